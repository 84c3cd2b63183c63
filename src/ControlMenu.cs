/*
 * Lets the player rebind game buttons for the controller chosen in InputModule. On enable it
 * titles the menu and, for a keyboard, shows the direction rows and rewires navigation around
 * them. An Assign call opens a modal prompt, turns off UI navigation and records the button to
 * bind; Update then asks InputManager each frame to rebind until it succeeds, closes the prompt,
 * and turns navigation back on once nothing is pending.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ControlMenu : AnimatedSubMenu
{
    private static ulong pressKeyHash = FNV.Hash("PRESS_ANY_KEY");
    private static ulong pressButtonHash = FNV.Hash("PRESS_ANY_BUTTON");
    private static ulong keyboardAndMouseHash = FNV.Hash("KEYBOARD_AND_MOUSE");
    private static ulong joystickHash = FNV.Hash("JOYSTICK");

    private GameObject upElement;
    private GameObject downElement;
    private GameObject leftElement;
    private GameObject rightElement;

    private MenuScrollViewButton upButton;
    private MenuScrollViewButton rightButton;
    private MenuScrollViewButton ladderButton;
    private MenuScrollViewButton powerButton;

    /// <summary>
    /// Null while no rebind is pending.
    /// </summary>
    private GameButton? toBeAssigned;
    /// <summary>
    /// Set by Assign so the next Update skips one attempt.
    /// </summary>
    private bool dontAssign;
    /// <summary>
    /// Remembers that navigation events were turned off, so Update turns them back on a single
    /// time.
    /// </summary>
    private bool mustEnableNavigationEvents;

    private GameButton[] noDouble = new GameButton[] { GameButton.UP, GameButton.DOWN, GameButton.LEFT, GameButton.RIGHT, GameButton.LADDER, GameButton.ATTACK, GameButton.POWERUP, GameButton.SUPERPOWER };

    protected override void Awake()
    {
        base.Awake();

        upElement = GetChild("ScrollViewFrame/ScrollView/Viewport/Content/Up");
        downElement = GetChild("ScrollViewFrame/ScrollView/Viewport/Content/Down");
        leftElement = GetChild("ScrollViewFrame/ScrollView/Viewport/Content/Left");
        rightElement = GetChild("ScrollViewFrame/ScrollView/Viewport/Content/Right");
        upButton = GetChildComponent<MenuScrollViewButton>("ScrollViewFrame/ScrollView/Viewport/Content/Up/UpButton");
        rightButton = GetChildComponent<MenuScrollViewButton>("ScrollViewFrame/ScrollView/Viewport/Content/Right/RightButton");
        ladderButton = GetChildComponent<MenuScrollViewButton>("ScrollViewFrame/ScrollView/Viewport/Content/Ladder/LadderButton");
        powerButton = GetChildComponent<MenuScrollViewButton>("ScrollViewFrame/ScrollView/Viewport/Content/Power/PowerButton");
    }

    protected override void OnEnable()
    {
        // Below zero means no controller is chosen, and the title and layout from before are left
        // as they are. Controller 0 is titled keyboard and mouse; any other, such as 2, shows the
        // joystick text followed by 2.
        if (InputModule.instance.controller >= 0)
        {
            if(InputModule.instance.controller == 0)
            {
                menuName = Translator.GetTranslation(keyboardAndMouseHash);
            }
            else
            {
                menuName = $"{Translator.GetTranslation(joystickHash)} {InputModule.instance.controller}";
            }
            // The keyboard layout shows Up, Down, Left and Right rows, so Ladder links up to
            // Right, Power links down to Up and focus starts on Up; otherwise those rows are
            // hidden, Ladder and Power link to each other and focus starts on Ladder.
            if (InputManager.instance.GetControllerType(InputModule.instance.controller) == ControllerType.KEYBOARD)
            {
                upElement.SetActive(true);
                downElement.SetActive(true);
                leftElement.SetActive(true);
                rightElement.SetActive(true);
                ladderButton.above = rightButton.gameObject;
                powerButton.below = upButton.gameObject;
                first = upButton.gameObject;
            }
            else
            {
                upElement.SetActive(false);
                downElement.SetActive(false);
                leftElement.SetActive(false);
                rightElement.SetActive(false);
                ladderButton.above = powerButton.gameObject;
                powerButton.below = ladderButton.gameObject;
                first = ladderButton.gameObject;
            }
            CancelAssign();
        }
        // Called after menuName and first are assigned, and also when no controller is chosen.
        base.OnEnable();
    }

    public void AssignUp()
    {
        Assign(GameButton.UP);
    }
    public void AssignDown()
    {
        Assign(GameButton.DOWN);
    }
    public void AssignLeft()
    {
        Assign(GameButton.LEFT);
    }
    public void AssignRight()
    {
        Assign(GameButton.RIGHT);
    }
    public void AssignLadder()
    {
        Assign(GameButton.LADDER);
    }
    public void AssignPowerUp()
    {
        Assign(GameButton.POWERUP);
    }
    public void AssignSuperPower()
    {
        Assign(GameButton.SUPERPOWER);
    }
    public void AssignAttack()
    {
        Assign(GameButton.ATTACK);
    }

    private void Assign(GameButton button)
    {
        toBeAssigned = button;
        dontAssign = true;
        string caption;
        if(InputManager.instance.GetControllerType(InputModule.instance.controller) == ControllerType.KEYBOARD)
        {
            caption = Translator.GetTranslation(pressKeyHash);
        }
        else
        {
            caption = Translator.GetTranslation(pressButtonHash);
        }
        // CancelAssign is passed to the dialog as its callback.
        ModalDialog.instance.Ask(caption, CancelAssign, 10f);
        mustEnableNavigationEvents = true;
        // Navigation is off so direction input pressed for the new binding does not move the menu
        // selection.
        EventSystem.current.sendNavigationEvents = false;
    }

    private void CancelAssign()
    {
        toBeAssigned = null;
        dontAssign = false;
    }

    protected override void Update()
    {
        base.Update();

        if(toBeAssigned.HasValue)
        {
            // Skipping the first Update after Assign means input from that frame is not taken as
            // the new binding.
            if(dontAssign)
            {
                dontAssign = false;
            }
            else if(InputManager.instance.TryReassignButton(InputModule.instance.controller, toBeAssigned.Value, noDouble))
            {
                // The rebind succeeded: the prompt closes, nothing is pending any more and the
                // helper is marked dirty.
                ModalDialog.instance.Close();
                CancelAssign();
                _helper.SetDirty();
            }
        }
        else if (mustEnableNavigationEvents)
        {
            // Runs on the first Update with nothing pending, whether the rebind succeeded or was
            // cancelled.
            mustEnableNavigationEvents = false;
            EventSystem.current.sendNavigationEvents = true;
        }
    }
}
