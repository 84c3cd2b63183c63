using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

// The menus of a scene (the title's root) or of the pause: one sub menu at a time, the previous ones kept to go back to.
public class MultiMenu : PeldariaBehaviour, IRoot, IUIRoot, ICancelHandler
{
    // Menu shown when the scene is kicked, if any.
    public SubMenu firstMenu;

    struct Entry
    {
        public SubMenu menu;
        public GameObject selected;
    }

    private List<Entry> _stack = new List<Entry>();
    private SubMenu _current;
    private SubMenu _next;
    private GameObject _nextSelected;
    private bool _switching;
    private bool _halted;

    public SubMenu nextMenu
    {
        get { return _next; }
    }

    public int stackCount
    {
        get { return _stack.Count; }
    }

    public virtual bool locked
    {
        get { return _halted || _switching || ModalDialog.instance.opened || (_current != null && (_current.state != UIState.SHOWN || _current.locked)); }
    }

    // IRoot:

    public void PreKick()
    {
        Gradient2DRenderer.enable = false;
    }

    // Back at the title, the players of the last game are gone.
    public void Kick()
    {
        _halted = false;
        TimeManager.instance.locked = false;
        GameManager.instance.DestroyAllPlayers();
        if (firstMenu != null)
            EnterRootMenu(firstMenu, false);
    }

    // The scene is leaving: the menus take no more input.
    public void Halt()
    {
        _halted = true;
    }

    public void EnterRootMenu(SubMenu menu, bool instant)
    {
        _stack.Clear();
        Switch(menu, null, instant);
    }

    public void EnterSubMenu(SubMenu menu)
    {
        Entry e;
        e.menu = _current;
        e.selected = EventSystem.current.currentSelectedGameObject;
        _stack.Add(e);
        MenuSoundManager.instance.Play(MenuSound.VALIDATE);
        Switch(menu, null, false);
    }

    // Returns false at the root menu.
    public virtual bool ReturnFromSubMenu()
    {
        if (_stack.Count == 0)
            return false;

        Entry e = _stack[_stack.Count - 1];
        _stack.RemoveAt(_stack.Count - 1);
        MenuSoundManager.instance.Play(MenuSound.BACK);
        Switch(e.menu, e.selected, false);
        return true;
    }

    public void ExitMenu(bool instant)
    {
        _stack.Clear();
        Switch(null, null, instant);
    }

    // The current menu hides, then the next one shows.
    void Switch(SubMenu menu, GameObject selected, bool instant)
    {
        _next = menu;
        _nextSelected = selected;
        _switching = true;

        if (_current != null)
        {
            if (instant)
                _current.state = UIState.HIDDEN;
            else if (_current.state != UIState.HIDDEN)
                _current.state = UIState.HIDING;
        }

        if (instant)
            Show(UIState.SHOWN);
        else if (_current == null || _current.state == UIState.HIDDEN)
            Show(UIState.SHOWING);
    }

    void Show(UIState s)
    {
        _current = _next;
        _next = null;
        _switching = false;
        if (_current == null)
            return;

        _current.state = s;
        if (_nextSelected != null)
            EventSystem.current.SetSelectedGameObject(_nextSelected);
        _nextSelected = null;
    }

    protected virtual void Update()
    {
        if (!_switching)
            return;

        if (_current == null || _current.state == UIState.HIDDEN)
            Show(UIState.SHOWING);
    }

    protected virtual void OnDisable()
    {
        // Forget what was going on.
        _stack.Clear();
        _next = null;
        _nextSelected = null;
        _switching = false;
    }

    public virtual void OnCancel(BaseEventData evt)
    {
        if (!locked)
            ReturnFromSubMenu();
        evt.Use();
    }
}
