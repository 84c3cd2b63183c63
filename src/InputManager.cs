/*
 * Samples nine devices, the keyboard at 0 and gamepads 1 to 8, on the first query of each frame.
 * Each device keeps its current and previous reading, so that presses can be told from holds. Game
 * buttons go through per-device bindings to ButtonNames, which are read as a KeyCode, a joystick
 * button or a raw axis direction. Game axes mix stick values with bound buttons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Reads the keyboard (controller 0) and the gamepads (controllers 1..nbGamepads) once per frame,
// through the bindings of each GameButton, remappable and kept in the PlayerPrefs.
public class InputManager
{

    public const int nbGamepads = 8;
    private const float deadZone = 0.2f;
    /// <summary>
    /// Half travel or more presses an axis direction, both for axis-read names and for the AxisWent
    /// queries.
    /// </summary>
    private const float pressThreshold = 0.5f;

    // Gamepad inputs read from a joystick button, and those read from the direction of a joystick axis.
    // As gamepads report them, the Y axes of the sticks grow downward and the d-pad's grows upward.
    private static readonly Dictionary<ButtonName, int> _padButtons = new Dictionary<ButtonName, int> {
        { ButtonName.GamepadA, 0 }, { ButtonName.GamepadB, 1 }, { ButtonName.GamepadX, 2 }, { ButtonName.GamepadY, 3 },
        { ButtonName.GamepadLB, 4 }, { ButtonName.GamepadRB, 5 }, { ButtonName.GamepadBack, 6 }, { ButtonName.GamepadStart, 7 },
        { ButtonName.GamepadLS, 8 }, { ButtonName.GamepadRS, 9 }
    };
    /// <summary>
    /// Axis numbers count from 1 like the names built in the constructor. The sign makes the listed
    /// direction positive, so DPadDown is pressed when axis 7 reads -0.5 or less.
    /// </summary>
    private static readonly Dictionary<ButtonName, (int axis, float sign)> _padAxes = new Dictionary<ButtonName, (int, float)> {
        { ButtonName.GamepadLT, (9, 1f) }, { ButtonName.GamepadRT, (10, 1f) },
        { ButtonName.DPadUp, (7, 1f) }, { ButtonName.DPadDown, (7, -1f) }, { ButtonName.DPadLeft, (6, -1f) }, { ButtonName.DPadRight, (6, 1f) },
        { ButtonName.LeftStickUp, (2, -1f) }, { ButtonName.LeftStickDown, (2, 1f) }, { ButtonName.LeftStickLeft, (1, -1f) }, { ButtonName.LeftStickRight, (1, 1f) }
    };

    // Default bindings, in the order of GameButton:
    // LEFT, RIGHT, UP, DOWN, MENU, SUBMIT, CANCEL, LADDER, ATTACK, POWERUP, SUPERPOWER, START, MENU_RIGHT, MENU_LEFT, MENU_UP, MENU_DOWN.
    private static readonly ButtonName[] _keyboardDefaults = {
        ButtonName.LeftArrow, ButtonName.RightArrow, ButtonName.UpArrow, ButtonName.DownArrow,
        ButtonName.Escape, ButtonName.Return, ButtonName.Backspace,
        ButtonName.Space, ButtonName.X, ButtonName.C, ButtonName.V, ButtonName.Return,
        ButtonName.RightArrow, ButtonName.LeftArrow, ButtonName.UpArrow, ButtonName.DownArrow
    };
    /// <summary>
    /// Both default arrays are indexed by (int)GameButton, so they must follow GameButton's order
    /// and length.
    /// </summary>
    private static readonly ButtonName[] _gamepadDefaults = {
        ButtonName.DPadLeft, ButtonName.DPadRight, ButtonName.DPadUp, ButtonName.DPadDown,
        ButtonName.GamepadStart, ButtonName.GamepadA, ButtonName.GamepadB,
        ButtonName.GamepadA, ButtonName.GamepadX, ButtonName.GamepadB, ButtonName.GamepadY, ButtonName.GamepadStart,
        ButtonName.DPadRight, ButtonName.DPadLeft, ButtonName.DPadUp, ButtonName.DPadDown
    };

    /// <summary>
    /// The constructor reads no PlayerPrefs, so saved bindings apply only once _Init has run.
    /// </summary>
    public static InputManager instance = new InputManager();

    /// <summary>
    /// down and wasDown span all of ButtonName, but only the names in inputs are ever written.
    /// </summary>
    private class Device
    {
        public ButtonName[] inputs;
        public ButtonName[] bindings;
        public bool[] down;
        public bool[] wasDown;
        public float[] axes;
        public float[] lastAxes;
    }

    private readonly Device[] _devices;
    private readonly KeyCode[] _keys;
    private readonly KeyCode[,] _joystickButtons;
    /// <summary>
    /// Each name must exist as an axis in the project's input settings for Input.GetAxisRaw to read
    /// it.
    /// </summary>
    private readonly string[,] _joystickAxes;
    private int _frame;

    public InputManager()
    {
        int nbNames = Enum.GetValues(typeof(ButtonName)).Length;
        var keyboardInputs = new List<ButtonName>();
        _keys = new KeyCode[nbNames];
        foreach (ButtonName n in Enum.GetValues(typeof(ButtonName)))
        {
            // Only names equal to a KeyCode member become keyboard inputs, so keyboard members
            // must keep their KeyCode's name.
            if (n != ButtonName.Unknown && Enum.TryParse(n.ToString(), out KeyCode k))
            {
                _keys[(int)n] = k;
                keyboardInputs.Add(n);
            }
        }
        // Every gamepad polls the same 20 names: the 10 read as buttons, then the 10 read from
        // axes.
        var gamepadInputs = new List<ButtonName>(_padButtons.Keys);
        gamepadInputs.AddRange(_padAxes.Keys);

        _joystickButtons = new KeyCode[nbGamepads, _padButtons.Count];
        _joystickAxes = new string[nbGamepads, 10];
        for (int c = 1; c <= nbGamepads; c++)
        {
            for (int b = 0; b < _padButtons.Count; b++)
                _joystickButtons[c - 1, b] = Enum.Parse<KeyCode>($"Joystick{c}Button{b}");
            for (int a = 1; a <= 10; a++)
                _joystickAxes[c - 1, a - 1] = $"Joystick{c}Axis{a}";
        }

        _devices = new Device[nbGamepads + 1];
        for (int c = 0; c < _devices.Length; c++)
        {
            // Bindings are cloned, so remapping one device touches neither the shared defaults nor
            // the other devices.
            _devices[c] = new Device {
                inputs = (c == 0 ? keyboardInputs : gamepadInputs).ToArray(),
                down = new bool[nbNames],
                bindings = (ButtonName[])(c == 0 ? _keyboardDefaults : _gamepadDefaults).Clone(),
                wasDown = new bool[nbNames],
                axes = new float[Enum.GetValues(typeof(GameAxis)).Length],
                lastAxes = new float[Enum.GetValues(typeof(GameAxis)).Length]
            };
        }
    }

    // Default bindings, then those saved in the PlayerPrefs.
    public void _Init()
    {
        for (int c = 0; c < _devices.Length; c++)
        {
            ButtonName[] bindings = (ButtonName[])(c == 0 ? _keyboardDefaults : _gamepadDefaults).Clone();
            foreach (GameButton b in Enum.GetValues(typeof(GameButton)))
            {
                // An absent key, or a name that ButtonName no longer has, leaves the default.
                if (Enum.TryParse(PlayerPrefs.GetString(PrefKey(c, b), ""), out ButtonName n))
                    bindings[(int)b] = n;
            }
            _devices[c].bindings = bindings;
        }
        // No frame is numbered -1, so the next query samples again even in a frame already read.
        // Presses seen earlier in that frame then stop counting as went down.
        _frame = -1;
    }

    public float GetAxisPosition(int controller, GameAxis axis)
    {
        Device d = GetDevice(controller);
        return d == null ? 0f : d.axes[(int)axis];
    }

    public bool ButtonWentDown(int controller, GameButton button)
    {
        Device d = GetDevice(controller);
        return d != null && WentDown(d, d.bindings[(int)button]);
    }

    public bool ButtonIsDown(int controller, GameButton button)
    {
        Device d = GetDevice(controller);
        // A binding to a name the device does not poll always reads as up.
        return d != null && d.down[(int)d.bindings[(int)button]];
    }

    /// <summary>
    /// The keyboard is tried first and the lowest-numbered controller wins; -1 means none.
    /// </summary>
    public int AnyButtonWentDown(GameButton button)
    {
        for (int c = 0; c < _devices.Length; c++)
        {
            if (ButtonWentDown(c, button))
                return c;
        }
        return -1;
    }

    public int AnyAnyButtonOrAxisChanged()
    {
        // Only new presses count; a release or any right-stick move never does.
        for (int c = 0; c < _devices.Length; c++)
        {
            if (AnyAnyButtonOrAxisChanged(c))
                return c;
        }
        return -1;
    }

    // A key, button or axis direction of the controller was pressed this frame.
    public bool AnyAnyButtonOrAxisChanged(int controller)
    {
        Device d = GetDevice(controller);
        if (d == null)
            return false;
        foreach (ButtonName n in d.inputs)
        {
            if (WentDown(d, n))
                return true;
        }
        return false;
    }

    public ButtonName GetButtonName(int controller, GameButton button)
    {
        Device d = GetDevice(controller);
        return d == null ? ButtonName.Unknown : d.bindings[(int)button];
    }

    public ControllerType GetControllerType(int controller)
    {
        // Any number other than 0, even -1, reads as a gamepad.
        return controller == 0 ? ControllerType.KEYBOARD : ControllerType.GAMEPAD;
    }

    // Binds the button to the key or gamepad button pressed this frame, if any. A button of noDouble
    // that had this key takes the button's former key, so that none of them shares a key.
    public bool TryReassignButton(int controller, GameButton button, GameButton[] noDouble)
    {
        Device d = GetDevice(controller);
        if (d == null)
            return false;
        foreach (ButtonName n in d.inputs)
        {
            // Takes the first new press in inputs order, except the four left-stick directions.
            // The range test finds those only while they stay together from LeftStickUp to
            // LeftStickRight in ButtonName.
            if (WentDown(d, n) && (n < ButtonName.LeftStickUp || n > ButtonName.LeftStickRight))
            {
                // Example, with POWERUP in noDouble: ATTACK is on X and POWERUP on C. Pressing C
                // for ATTACK leaves ATTACK on C and POWERUP on X.
                ButtonName previous = d.bindings[(int)button];
                // Buttons left out of noDouble may end up sharing the key.
                foreach (GameButton other in noDouble)
                {
                    if (other != button && d.bindings[(int)other] == n)
                        d.bindings[(int)other] = previous;
                }
                d.bindings[(int)button] = n;

                foreach (GameButton b in Enum.GetValues(typeof(GameButton)))
                    PlayerPrefs.SetString(PrefKey(controller, b), d.bindings[(int)b].ToString());
                PlayerPrefs.Save();
                return true;
            }
        }
        return false;
    }

    public bool AxisWentUp(int controller, GameAxis axis)
    {
        // Up and Right both test the positive side, and Down and Left the negative one; only the
        // axis argument tells them apart.
        return AxisCrossed(controller, axis, 1f);
    }

    public bool AxisWentDown(int controller, GameAxis axis)
    {
        return AxisCrossed(controller, axis, -1f);
    }

    public bool AxisWentRight(int controller, GameAxis axis)
    {
        return AxisCrossed(controller, axis, 1f);
    }

    public bool AxisWentLeft(int controller, GameAxis axis)
    {
        return AxisCrossed(controller, axis, -1f);
    }

    public int AnyAxisWentLeft(GameAxis axis)
    {
        for (int c = 0; c < _devices.Length; c++)
        {
            if (AxisWentLeft(c, axis))
                return c;
        }
        return -1;
    }

    public int AnyAxisWentRight(GameAxis axis)
    {
        for (int c = 0; c < _devices.Length; c++)
        {
            if (AxisWentRight(c, axis))
                return c;
        }
        return -1;
    }

    private static string PrefKey(int controller, GameButton button)
    {
        // Controller 1's ATTACK is saved as Input1_ATTACK, so renaming a GameButton member loses
        // its saved binding.
        return $"Input{controller}_{button}";
    }

    private static bool WentDown(Device d, ButtonName n)
    {
        // True only on the first sample where the input is down.
        return d.down[(int)n] && !d.wasDown[(int)n];
    }

    private bool AxisCrossed(int controller, GameAxis axis, float sign)
    {
        Device d = GetDevice(controller);
        // With sign 1, a reading of 0.3 then 0.7 gives true, and 0.7 then 0.8 gives false.
        return d != null && d.axes[(int)axis] * sign >= pressThreshold && d.lastAxes[(int)axis] * sign < pressThreshold;
    }

    private Device GetDevice(int controller)
    {
        // Out-of-range controllers get null without sampling, and each caller turns that into
        // false, 0 or Unknown.
        if (controller < 0 || controller >= _devices.Length)
            return null;
        Sample();
        return _devices[controller];
    }

    // Reads every device once per frame (whatever the time scale), on the frame's first query.
    private void Sample()
    {
        if (_frame == Time.frameCount)
            return;
        _frame = Time.frameCount;

        for (int c = 0; c < _devices.Length; c++)
        {
            Device d = _devices[c];
            (d.wasDown, d.down) = (d.down, d.wasDown);
            foreach (ButtonName n in d.inputs)
                d.down[(int)n] = IsPressed(c, n);

            (d.lastAxes, d.axes) = (d.axes, d.lastAxes);
            // Axes come after the buttons, because StickOrButtons reads this frame's down values.
            d.axes[(int)GameAxis.LEFT_X] = StickOrButtons(c, 1, 1f, GameButton.LEFT, GameButton.RIGHT);
            // The Y axes are flipped so that up is positive, matching DOWN as the negative button
            // and UP as the positive one.
            d.axes[(int)GameAxis.LEFT_Y] = StickOrButtons(c, 2, -1f, GameButton.DOWN, GameButton.UP);
            d.axes[(int)GameAxis.RIGHT_X] = Stick(c, 4, 1f);
            d.axes[(int)GameAxis.RIGHT_Y] = Stick(c, 5, -1f);
            d.axes[(int)GameAxis.MENU_X] = StickOrButtons(c, 1, 1f, GameButton.MENU_LEFT, GameButton.MENU_RIGHT);
            d.axes[(int)GameAxis.MENU_Y] = StickOrButtons(c, 2, -1f, GameButton.MENU_DOWN, GameButton.MENU_UP);
        }
    }

    private bool IsPressed(int controller, ButtonName n)
    {
        if (controller == 0)
            return Input.GetKey(_keys[(int)n]);
        if (_padButtons.TryGetValue(n, out int button))
            return Input.GetKey(_joystickButtons[controller - 1, button]);
        (int axis, float sign) = _padAxes[n];
        // No dead zone applies here, so GamepadLT at 0.6 on axis 9 counts as pressed.
        return Input.GetAxisRaw(_joystickAxes[controller - 1, axis - 1]) * sign >= pressThreshold;
    }

    private float Stick(int controller, int axis, float sign)
    {
        if (controller == 0)
            return 0f;
        float v = Input.GetAxisRaw(_joystickAxes[controller - 1, axis - 1]) * sign;
        // A raw 0.15 reads 0, and a raw -0.4 on axis 2 with sign -1 gives 0.4.
        return Mathf.Abs(v) < deadZone ? 0f : v;
    }

    private float StickOrButtons(int controller, int axis, float sign, GameButton negative, GameButton positive)
    {
        float v = Stick(controller, axis, sign);
        if (v != 0f)
            return v;
        Device d = _devices[controller];
        // The stick wins once it is past the dead zone. Otherwise the bound buttons give 1 or -1,
        // or 0 when both or neither are held.
        return (d.down[(int)d.bindings[(int)positive]] ? 1f : 0f) - (d.down[(int)d.bindings[(int)negative]] ? 1f : 0f);
    }
}
