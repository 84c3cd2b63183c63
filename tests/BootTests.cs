/*
 * Boots the main scene and checks two moments: after one frame the Fader is shown, the cursor
 * confined, and no play mode or controller chosen; within 100 frames PressStart is loaded, active
 * and uncovered, with time unlocked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Engine")]
public class BootTests
{
    // The main scene's objects woken, GameManager reaches "PressStart" behind the Fader.
    [Fact]
    public void LaunchReachesPressStartBehindTheFader()
    {
        Engine.Reset();
        GameManager manager = MainScene.Build();
        // Each scene loaded later is filled with its objects by name.
        SceneManager.sceneLoaded += (scene, mode) => Scenes.Fill(scene.name);

        Engine.Frame();
        Assert.Equal(UIState.SHOWN, Fader.instance.state);
        Assert.Equal(CursorLockMode.Confined, Cursor.lockState);
        Assert.Equal(PlayMode.NONE, manager.playMode);
        Assert.Equal(-1, manager.initialController);

        Engine.Frames(100);
        Assert.True(SceneManager.GetSceneByName("PressStart").isLoaded);
        Assert.Equal("PressStart", SceneManager.GetActiveScene().name);
        Assert.Equal(UIState.HIDDEN, Fader.instance.state);
        Assert.False(TimeManager.instance.locked);
    }
}
