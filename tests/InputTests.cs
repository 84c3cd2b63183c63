using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class InputTests : IDisposable
{
    static InputManager input { get { return InputManager.instance; } }

    public InputTests()
    {
        Engine.Reset();
        input._Init();
    }

    // No rebinding outlives its test.
    public void Dispose()
    {
        PlayerPrefs.DeleteAll();
        input._Init();
    }

    static GameObject UI(string path, GameObject parent)
    {
        foreach (string name in path.Split('/'))
        {
            Transform t = parent.transform.Find(name);
            if (t == null)
            {
                GameObject go = new GameObject(name, typeof(RectTransform));
                go.transform.SetParent(parent.transform, false);
                t = go.transform;
            }
            parent = t.gameObject;
        }
        return parent;
    }

    // The main scene's EventSystem, menu sounds and dialog
    static GameObject MainScene()
    {
        GameObject root = new GameObject("Main");
        root.SetActive(false);
        GameObject events = UI("EventSystem", root);
        events.AddComponent<EventSystem>();
        events.AddComponent<InputModule>();
        GameObject sounds = UI("MenuSounds", root);
        foreach (string s in new[] { "Validate", "Move", "Back" })
            SceneKit.Sound(sounds, s);
        sounds.AddComponent<MenuSoundManager>();
        GameObject dialog = UI("ModalDialog", root);
        UI("Canvas/Text", dialog).AddComponent<TextMeshProUGUI>();
        UI("Canvas/Yes", dialog).AddComponent<Button>();
        UI("Canvas/No", dialog).AddComponent<Button>();
        dialog.AddComponent<ModalDialog>();
        // The buttons' wiring, that lets the cancel go by.
        UI("Canvas/No", dialog).AddComponent<EventTrigger>();
        return root;
    }

    // The title's controls: START on a controller in ControlSelectMenu enters ControlMenu; its Left row assigns LEFT
    static ControlMenu Controls(KeyCode start, out GameObject left)
    {
        GameObject root = MainScene();
        GameObject fader = UI("Fader", root);
        fader.AddComponent<CanvasGroup>();
        fader.AddComponent<Fader>();
        GameObject menus = UI("Menus", root);
        MultiMenu multi = menus.AddComponent<MultiMenu>();
        GameObject header = UI("Header", menus);
        header.AddComponent<TextMeshProUGUI>();
        header.AddComponent<Animator>();
        header.AddComponent<MenuHeader>();
        UI("Helper", menus).AddComponent<MenuHelper>().gameObject.SetActive(false);

        GameObject select = UI("ControlSelect", menus);
        select.SetActive(false);
        UI("Text", select).AddComponent<TextMeshProUGUI>();
        ControlSelectMenu selectMenu = select.AddComponent<ControlSelectMenu>();

        GameObject control = UI("Control", menus);
        control.SetActive(false);
        foreach (string row in new[] { "Up", "Down", "Left", "Right", "Ladder", "Power" })
            UI($"ScrollViewFrame/ScrollView/Viewport/Content/{row}/{row}Button", control).AddComponent<MenuScrollViewButton>();
        ControlMenu menu = control.AddComponent<ControlMenu>();
        selectMenu.showTime = selectMenu.hideTime = menu.showTime = menu.hideTime = 0.1f;
        left = control.transform.Find("ScrollViewFrame/ScrollView/Viewport/Content/Left/LeftButton").gameObject;
        left.AddComponent<Button>().onClick.AddListener(menu.AssignLeft);

        root.SetActive(true);
        Fader.instance.HideInstant();
        multi.EnterRootMenu(selectMenu, false);
        Engine.Frames(10);
        SceneKit.Press(start);
        Engine.Frames(20);
        Assert.Equal(UIState.SHOWN, menu.state);
        return menu;
    }

    static bool asking { get { return ModalDialog.instance.transform.Find("Canvas").gameObject.activeSelf; } }

    [Fact]
    public void RebindingAKeyInTheControlMenuMovesWithItAndIsKeptAcrossRestarts()
    {
        Controls(KeyCode.Return, out GameObject left);
        EventSystem.current.SetSelectedGameObject(left);
        SceneKit.Press(KeyCode.Return);
        Engine.Frame();
        Assert.True(asking);

        // Even the menus' CANCEL key is taken: the menus do not hear it meanwhile.
        SceneKit.Press(KeyCode.Backspace);
        Assert.False(asking);
        Assert.Equal(ButtonName.Backspace, input.GetButtonName(0, GameButton.LEFT));
        Input.SetKey(KeyCode.Backspace, true);
        Engine.Frame();
        Assert.Equal(-1f, input.GetAxisPosition(0, GameAxis.LEFT_X));

        Engine.Reset();
        input._Init();
        Assert.Equal(ButtonName.Backspace, input.GetButtonName(0, GameButton.LEFT));
    }

    [Fact]
    public void AKeyOfAnotherGameplayButtonIsSwappedNotShared()
    {
        ControlMenu menu = Controls(KeyCode.Return, out _);
        menu.AssignAttack();
        Engine.Frame();
        SceneKit.Press(KeyCode.Space);

        Assert.Equal(ButtonName.Space, input.GetButtonName(0, GameButton.ATTACK));
        Assert.Equal(ButtonName.X, input.GetButtonName(0, GameButton.LADDER));
    }

    [Fact]
    public void AnUnansweredRebindingTimesOutAndLeavesTheBinding()
    {
        ControlMenu menu = Controls(KeyCode.Joystick1Button7, out _);
        menu.AssignLadder();
        Engine.Frames(510);
        Assert.False(asking);

        SceneKit.Press(KeyCode.Joystick1Button3);
        Engine.Frame();
        Assert.Equal(ButtonName.GamepadA, input.GetButtonName(1, GameButton.LADDER));
        Assert.True(EventSystem.current.sendNavigationEvents);
    }

    [Fact]
    public void AHeldDirectionMovesOnceThenRepeatsAfterADelay()
    {
        ControlMenu menu = Controls(KeyCode.Return, out _);
        MenuScrollViewButton[] rows = menu.GetComponentsInChildren<MenuScrollViewButton>();
        for (int i = 0; i < 3; i++)
            rows[i].below = rows[i + 1].gameObject;
        // While the menu flips (locked), it takes no input.
        menu.locked = true;
        SceneKit.Press(KeyCode.DownArrow);
        Engine.Frame();
        Assert.Equal(rows[0].gameObject, EventSystem.current.currentSelectedGameObject);

        menu.locked = false;
        Input.SetKey(KeyCode.DownArrow, true);
        Engine.Frames(20);
        Assert.Equal(rows[1].gameObject, EventSystem.current.currentSelectedGameObject);
        Engine.Frames(10);
        Assert.Equal(rows[2].gameObject, EventSystem.current.currentSelectedGameObject);

        // A new push moves at once.
        Input.SetKey(KeyCode.DownArrow, false);
        Engine.Frame();
        SceneKit.Press(KeyCode.DownArrow);
        Assert.Equal(rows[3].gameObject, EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void AButtonWentDownOnlyOnTheFrameOfThePressAlsoWhilePaused()
    {
        Time.timeScale = 0f;
        Engine.Frame();
        Assert.Equal(-1, input.AnyButtonWentDown(GameButton.ATTACK));
        Assert.Equal(-1, input.AnyAnyButtonOrAxisChanged());

        Input.SetKey(KeyCode.Joystick3Button2, true);
        Engine.Frame();
        Assert.Equal(3, input.AnyButtonWentDown(GameButton.ATTACK));
        Assert.Equal(3, input.AnyAnyButtonOrAxisChanged());

        Engine.Frame();
        Assert.False(input.ButtonWentDown(3, GameButton.ATTACK));
        Assert.True(input.ButtonIsDown(3, GameButton.ATTACK));
        Assert.Equal(-1, input.AnyAnyButtonOrAxisChanged());

        // A release is no activity.
        Input.SetKey(KeyCode.Joystick3Button2, false);
        Engine.Frame();
        Assert.False(input.ButtonIsDown(3, GameButton.ATTACK));
        Assert.False(input.AnyAnyButtonOrAxisChanged(3));
    }

    [Fact]
    public void AnAxisGoesLeftOnceWhenItCrossesHalfWay()
    {
        Input.SetAxis("Joystick2Axis1", -0.1f);
        Engine.Frame();
        Assert.Equal(0f, input.GetAxisPosition(2, GameAxis.LEFT_X));

        Input.SetAxis("Joystick2Axis1", -0.4f);
        Engine.Frame();
        Assert.Equal(-0.4f, input.GetAxisPosition(2, GameAxis.LEFT_X));
        Assert.Equal(-1, input.AnyAxisWentLeft(GameAxis.LEFT_X));

        Input.SetAxis("Joystick2Axis1", -0.8f);
        Engine.Frame();
        Assert.Equal(2, input.AnyAxisWentLeft(GameAxis.LEFT_X));
        Engine.Frame();
        Assert.Equal(-1, input.AnyAxisWentLeft(GameAxis.LEFT_X));

        // Sticks grow downward, the game's Y axis upward; the keyboard's arrows are an axis too.
        Input.SetAxis("Joystick2Axis2", -1f);
        Input.SetKey(KeyCode.UpArrow, true);
        Engine.Frame();
        Assert.Equal(1f, input.GetAxisPosition(2, GameAxis.LEFT_Y));
        Assert.True(input.AxisWentUp(0, GameAxis.LEFT_Y));
    }

    [Fact]
    public void OnlyTheMenusControllerCancelsAndTheCancelGoesUpToTheDialog()
    {
        MainScene().SetActive(true);
        Engine.Frame();
        bool no = false;
        ModalDialog.instance.Confirm("?", null, () => no = true, 0f);
        InputModule.instance.controller = 2;

        SceneKit.Press(KeyCode.Backspace);
        Assert.False(no);
        SceneKit.Press(KeyCode.Joystick2Button1);
        Assert.True(no);
    }
}
