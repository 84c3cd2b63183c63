/*
 * Checks InputManager's bindings, its per-frame button and axis readings and the menus' input
 * handling by setting real key and axis states and running frames. The constructor resets the
 * engine and reinitializes the bindings, and Dispose reinitializes them after clearing the
 * PlayerPrefs. Controls walks the title menus to the control menu, and asking tells whether the
 * modal dialog waiting for a new key is open. In these tests controller 0 is the keyboard, and the
 * JoystickN keys and axes belong to controller N.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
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
        // Prefs are cleared before _Init so the binding a test saved is not read back.
        PlayerPrefs.DeleteAll();
        input._Init();
    }

    // The title's controls: Parameters, the controls entry, then START on a controller enters ControlMenu
    static ControlMenu Controls(KeyCode start)
    {
        Title t = TitleKit.Boot();
        TitleKit.Open(t, "MainMenu/Parameters", t.parameters);
        TitleKit.Open(t, "Parameters/ControlButton", t.controlSelect);
        // The start key decides which controller opened the menu and whose bindings are edited.
        TitleKit.Press(start);
        TitleKit.Until(() => t.control.state == UIState.SHOWN);
        return (ControlMenu)t.control;
    }

    static bool asking { get { return ModalDialog.instance.opened; } }

    [Fact]
    public void RebindingAKeyInTheControlMenuMovesWithItAndIsKeptAcrossRestarts()
    {
        ControlMenu menu = Controls(KeyCode.Return);
        // Selecting the LEFT row and pressing Return asks for a new key.
        EventSystem.current.SetSelectedGameObject(menu.GetChild("ScrollViewFrame/ScrollView/Viewport/Content/Left/LeftButton"));
        SceneKit.Press(KeyCode.Return);
        Engine.Frame();
        Assert.True(asking);

        // Even the menus' CANCEL key is taken: the menus do not hear it meanwhile.
        SceneKit.Press(KeyCode.Backspace);
        // The Backspace press answers the question, closes it and becomes LEFT's key.
        Assert.False(asking);
        Assert.Equal(ButtonName.Backspace, input.GetButtonName(0, GameButton.LEFT));
        // Held down, the new key drives LEFT_X to -1, so the axis follows the rebinding.
        Input.SetKey(KeyCode.Backspace, true);
        Engine.Frame();
        Assert.Equal(-1f, input.GetAxisPosition(0, GameAxis.LEFT_X));

        // After a fresh engine, _Init reads the binding back from PlayerPrefs.
        Engine.Reset();
        input._Init();
        Assert.Equal(ButtonName.Backspace, input.GetButtonName(0, GameButton.LEFT));
    }

    [Fact]
    public void AKeyOfAnotherGameplayButtonIsSwappedNotShared()
    {
        ControlMenu menu = Controls(KeyCode.Return);
        menu.AssignAttack();
        Engine.Frame();
        // Space belonged to LADDER, so taking it for ATTACK gives LADDER ATTACK's former key, X.
        SceneKit.Press(KeyCode.Space);

        Assert.Equal(ButtonName.Space, input.GetButtonName(0, GameButton.ATTACK));
        Assert.Equal(ButtonName.X, input.GetButtonName(0, GameButton.LADDER));
    }

    [Fact]
    public void AnUnansweredRebindingTimesOutAndLeavesTheBinding()
    {
        ControlMenu menu = Controls(KeyCode.Joystick1Button7);
        menu.AssignLadder();
        // After 510 frames without an answer the question closes by itself.
        Engine.Frames(510);
        Assert.False(asking);

        // A press after the timeout is no longer taken as the answer: LADDER keeps GamepadA and
        // navigation events are sent again.
        SceneKit.Press(KeyCode.Joystick1Button3);
        Engine.Frame();
        Assert.Equal(ButtonName.GamepadA, input.GetButtonName(1, GameButton.LADDER));
        Assert.True(EventSystem.current.sendNavigationEvents);
    }

    [Fact]
    public void AHeldDirectionMovesOnceThenRepeatsAfterADelay()
    {
        ControlMenu menu = Controls(KeyCode.Return);
        MenuScrollViewButton[] rows = menu.GetComponentsInChildren<MenuScrollViewButton>();
        // While the menu flips (locked), it takes no input.
        menu.locked = true;
        SceneKit.Press(KeyCode.DownArrow);
        Engine.Frame();
        Assert.Equal(rows[0].gameObject, EventSystem.current.currentSelectedGameObject);

        menu.locked = false;
        // Held from here, the selection moves once within twenty frames, then repeats once the
        // delay has passed, by thirty frames.
        Input.SetKey(KeyCode.DownArrow, true);
        Engine.Frames(20);
        Assert.Equal(rows[1].gameObject, EventSystem.current.currentSelectedGameObject);
        Engine.Frames(10);
        Assert.Equal(rows[2].gameObject, EventSystem.current.currentSelectedGameObject);

        // A new push moves at once.
        Input.SetKey(KeyCode.DownArrow, false);
        // The frame with the key up ends the hold, so the next press counts as a new push.
        Engine.Frame();
        SceneKit.Press(KeyCode.DownArrow);
        Assert.Equal(rows[3].gameObject, EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void AButtonWentDownOnlyOnTheFrameOfThePressAlsoWhilePaused()
    {
        // Time stops, yet input is still read every frame.
        Time.timeScale = 0f;
        Engine.Frame();
        // -1 stands for no controller; a match gives the controller's number, 3 for Joystick3.
        Assert.Equal(-1, input.AnyButtonWentDown(GameButton.ATTACK));
        Assert.Equal(-1, input.AnyAnyButtonOrAxisChanged());

        Input.SetKey(KeyCode.Joystick3Button2, true);
        Engine.Frame();
        Assert.Equal(3, input.AnyButtonWentDown(GameButton.ATTACK));
        Assert.Equal(3, input.AnyAnyButtonOrAxisChanged());

        // On the next frame the button is only held: down, but neither went down nor changed.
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
        // -0.1 is within the dead zone and reads 0.
        Input.SetAxis("Joystick2Axis1", -0.1f);
        Engine.Frame();
        Assert.Equal(0f, input.GetAxisPosition(2, GameAxis.LEFT_X));

        // -0.4 is read as it is but has not crossed -0.5, so no controller went left.
        Input.SetAxis("Joystick2Axis1", -0.4f);
        Engine.Frame();
        Assert.Equal(-0.4f, input.GetAxisPosition(2, GameAxis.LEFT_X));
        Assert.Equal(-1, input.AnyAxisWentLeft(GameAxis.LEFT_X));

        // Crossing -0.5 makes controller 2 go left on that frame alone.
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
        MainScene.Build();
        Engine.Frame();
        bool no = false;
        ModalDialog.instance.Confirm("?", null, () => no = true, 0f);
        // Controller 2 owns the menus, so the keyboard's Backspace is ignored and only
        // Joystick2Button1 cancels, which calls the dialog's no callback.
        InputModule.instance.controller = 2;

        SceneKit.Press(KeyCode.Backspace);
        Assert.False(no);
        SceneKit.Press(KeyCode.Joystick2Button1);
        Assert.True(no);
    }
}
