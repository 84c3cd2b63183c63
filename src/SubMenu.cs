/*
 * A menu page driven by a MultiMenu parent through state. This base class turns SHOWING into SHOWN
 * and HIDING into HIDDEN, and it keeps its object active only while SHOWN. Enabling the menu
 * writes its translated name to the sibling Header and selects first. Translate refreshes the
 * name, and updates the header only while the menu is shown.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SubMenu : PeldariaBehaviour, ITranslatable, IListener
{
    // Translation key of the name shown in the header.
    public string nameKey;
    // Element selected when the menu is enabled.
    public GameObject first;

    protected MenuHeader _header;
    protected MenuHelper _helper;

    private UIState _state = UIState.HIDDEN;
    private MultiMenu _manager;

    public string menuName { get; set; }

    public bool locked { get; set; }

    public MultiMenu manager
    {
        get { return _manager; }
    }

    // A plain sub menu shows and hides at once.
    public virtual UIState state
    {
        get { return _state; }
        set
        {
            if (value == UIState.SHOWING)
                value = UIState.SHOWN;
            else if (value == UIState.HIDING)
                value = UIState.HIDDEN;

            SetState(value);
            // Because the menu is hidden at once, MultiMenu's Switch finds it HIDDEN in the same
            // call and shows the next menu without waiting a frame.
            gameObject.SetActive(value == UIState.SHOWN);
        }
    }

    protected void SetState(UIState s)
    {
        _state = s;
    }

    protected override void Awake()
    {
        base.Awake();

        _manager = GetComponentInParent<MultiMenu>();
        _header = GetSiblingComponent<MenuHeader>("Header");
        _helper = GetSiblingComponent<MenuHelper>("Helper");
        if (!string.IsNullOrEmpty(nameKey))
            menuName = Translator.GetTranslation(FNV.Hash(nameKey), "!!!" + nameKey + "!!!");
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // menuName stays null without nameKey, so the header then keeps its previous text.
        if (menuName != null && _header != null)
            _header.SetText(menuName);
        if (first != null)
            EventSystem.current.SetSelectedGameObject(first);
    }

    public virtual void Translate()
    {
        if (string.IsNullOrEmpty(nameKey))
            return;

        menuName = Translator.GetTranslation(FNV.Hash(nameKey), "!!!" + nameKey + "!!!");
        if (_state == UIState.SHOWN && _header != null)
            _header.SetText(menuName);
    }
}
