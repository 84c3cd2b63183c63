/*
 * Lays out up to five hint entries, each showing a game button's key, its gamepad sprite name, or
 * both. Setters only mark it dirty, and Update redoes the layout at most once per frame. With
 * autoController, Update first switches to whichever controller pressed something.
 */
using UnityEngine;

// Bottom bar showing the actions available in the menu, with the keys or buttons of the controller.
public class MenuHelper : PeldariaBehaviour
{
    public float spacing = 20f;

    private ControlDisplay[] _entries;
    /// <summary>
    /// The five arrays match by index with the entries Awake fills in: Validate, Back, StartGame,
    /// WaitingPlayer, Zoom. StartGame and WaitingPlayer both show START.
    /// </summary>
    private GameButton[] _buttons = { GameButton.SUBMIT, GameButton.CANCEL, GameButton.START, GameButton.START, GameButton.SUBMIT };
    private bool[] _shown = new bool[5];
    private bool _leftAlign;
    private bool _autoController;
    private bool _showKeyboard;
    private int _controller;
    private bool _dirty = true;

    public bool showValidate { set { Show(0, value); } }
    public bool showBack { set { Show(1, value); } }
    public bool showStartGame { set { Show(2, value); } }
    public bool showWaitingPlayer { set { Show(3, value); } }
    public bool showZoom { set { Show(4, value); } }

    public bool leftAlign { set { _leftAlign = value; _dirty = true; } }
    public bool showKeyboard { set { _showKeyboard = value; _dirty = true; } }
    // Follows the last controller used.
    public bool autoController { set { _autoController = value; } }

    public int controller
    {
        get { return _controller; }
        set { _controller = value; _dirty = true; }
    }

    void Show(int i, bool value)
    {
        _shown[i] = value;
        _dirty = true;
    }

    protected override void Awake()
    {
        base.Awake();

        _entries = new ControlDisplay[5];
        _entries[0] = GetChildComponent<ControlDisplay>("Validate");
        _entries[1] = GetChildComponent<ControlDisplay>("Back");
        _entries[2] = GetChildComponent<ControlDisplay>("StartGame");
        _entries[3] = GetChildComponent<ControlDisplay>("WaitingPlayer");
        _entries[4] = GetChildComponent<ControlDisplay>("Zoom");
    }

    // The bindings changed.
    public void SetDirty()
    {
        _dirty = true;
    }

    void Update()
    {
        if (_autoController)
        {
            // The switch is checked before the refresh, so it shows in the same frame.
            int c = InputManager.instance.AnyAnyButtonOrAxisChanged();
            if (c >= 0 && c != _controller)
                controller = c;
        }

        if (_dirty)
            Refresh();
    }

    void Refresh()
    {
        _dirty = false;

        float width = GetComponent<RectTransform>().rect.width;
        // In either alignment, shown entries keep the order Validate to Zoom from left to right,
        // and hidden ones take no room.
        float x = _leftAlign ? 0f : width;
        for (int j = 0; j < _entries.Length; j++)
        {
            int i = _leftAlign ? j : _entries.Length - 1 - j;
            _entries[i].gameObject.SetActive(_shown[i]);
            if (!_shown[i])
                continue;

            // The keyboard label always comes from controller 0's bindings, even when a gamepad is
            // shown.
            string key = InputDisplay.GetInputText(InputManager.instance.GetButtonName(0, _buttons[i]));
            // For a gamepad, the key text appears only with showKeyboard, and a controller with no
            // device gets null for the pad name.
            if (_controller == 0)
                _entries[i].Set(key, null);
            else
                _entries[i].Set(_showKeyboard ? key : null, PadButton(InputManager.instance.GetButtonName(_controller, _buttons[i])));

            RectTransform rect = _entries[i].GetComponent<RectTransform>();
            if (!_leftAlign)
                x -= rect.rect.width;
            rect.anchoredPosition = new Vector2(x, rect.anchoredPosition.y);
            // Right-aligned in a width of 800, with all entries shown, 100 wide and spacing 20:
            // Zoom sits at 700, WaitingPlayer at 580, down to Validate at 220.
            x += _leftAlign ? rect.rect.width + spacing : -spacing;
        }
    }

    // The name of a gamepad input as ControlDisplay knows it.
    static string PadButton(ButtonName button)
    {
        // GamepadLB gives LB, DPadUp gives UP, any LeftStick direction gives LS, and keyboard
        // names give null.
        string name = button.ToString();
        if (name.StartsWith("Gamepad"))
            return name.Substring(7).ToUpperInvariant();
        if (name.StartsWith("DPad"))
            return name.Substring(4).ToUpperInvariant();
        if (name.StartsWith("LeftStick"))
            return "LS";
        return null;
    }
}
