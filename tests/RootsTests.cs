/*
 * Runs the game through its top-level scenes: PressStart, Title, the time summary and VersusEnd,
 * which SceneKit.Launch loads while Fill builds each scene's content. Fill hands every scene to
 * CampaignKit except VersusEnd, built here with one player image per possible player. Press holds
 * a key for one frame, then runs a hundred frames so scene loads and transitions end before the
 * assertions.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static CampaignKit;

[Collection("Engine")]
public class RootsTests
{
    // The campaign's scenes, and "VersusEnd": an image per player, with its score
    static void Fill(string scene)
    {
        if (scene != "VersusEnd")
        {
            CampaignKit.Fill(scene);
            return;
        }
        // Root gives the scene's canvas, under which the player images are built before the scene
        // wakes.
        VersusEnd end = Root<VersusEnd>(out GameObject canvas);
        for (int i = 1; i <= GameManager.maxNbPlayer; i++)
        {
            GameObject image = MainScene.Child("PlayerImage" + i, canvas);
            image.AddComponent<Animator>();
            MainScene.Child("Text", MainScene.Child("Score", image)).AddComponent<TextMeshProUGUI>();
            // playerIndex is zero-based, so PlayerImage1 shows player 0.
            image.AddComponent<PlayerImage>().playerIndex = i - 1;
            // Each image's Score starts inactive.
            image.transform.Find("Score").gameObject.SetActive(false);
        }
        // Woken only once all the images and their texts exist.
        Wake(end);
    }

    static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Engine.Frame();
        Input.SetKey(key, false);
        Engine.Frames(100);
    }

    // Only START leaves "PressStart"; the title's menus follow the gamepad that pressed it.
    [Fact]
    public void StartOnAGamepadReachesTitleWithThatController()
    {
        Engine.Reset();
        GameManager manager = SceneKit.Launch(Fill);
        // A button other than START leaves the game in PressStart.
        Press(KeyCode.Joystick2Button0);
        Assert.Equal("PressStart", SceneManager.GetActiveScene().name);

        Press(KeyCode.Joystick2Button7);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
        Assert.False(SceneManager.GetSceneByName("PressStart").isLoaded);
        // The controller that pressed START is kept both as the initial controller and as the
        // menus' controller.
        Assert.Equal(2, manager.initialController);
        Assert.Equal(2, InputModule.instance.controller);
    }

    // After playing in the castle, the time summary shows what GameManager counted; SUBMIT returns to the title.
    [Fact]
    public void TimeDisplayShowsTheTimesGameManagerCounted()
    {
        Engine.Reset();
        GameManager manager = SceneKit.Launch(Fill);
        manager.playMode = PlayMode.COOP;
        manager.firstLevel = GameManager.firstCastleLevel;
        manager.GoToFirstLevel();
        // 250 frames of play in the first castle level add to the castle time.
        Engine.Frames(250);
        manager.nbDeath = 3;
        manager.hasCheat = true;

        manager.GoToTimeDisplay();
        Engine.Frames(100);
        // The castle time is truncated to whole seconds; kept between 2 and 9, it is one digit, so
        // the text is "00:0" then that digit.
        int seconds = (int)manager.castleTime;
        Assert.InRange(seconds, 2, 9);
        Assert.Equal("00:0" + seconds, Find<TextMeshProUGUI>("Canvas/Castle").text);
        // The swamp was never played, so its time shows as dashes.
        Assert.Equal("--:--", Find<TextMeshProUGUI>("Canvas/Swamp").text);
        Assert.Equal("3", Find<TextMeshProUGUI>("Canvas/Deaths").text);
        Assert.Equal("0", Find<TextMeshProUGUI>("Canvas/Continues").text);
        // FindInActive reaches Root even when it is inactive; the Cheat marker shows because
        // hasCheat is set.
        Assert.True(Register.FindInActive("Root").transform.Find("Canvas/Cheat").gameObject.activeSelf);

        Press(KeyCode.Return);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
    }

    // A time attack won by one of three players: scores, the winner's cup, the others' poses; unused images hidden.
    [Fact]
    public void VersusEndShowsScoresAndTheWinner()
    {
        Engine.Reset();
        GameManager manager = SceneKit.Launch(Fill);
        manager.playMode = PlayMode.TIME_ATTACK;
        // Three players with scores 4, 7 and 2; the second one is the winner.
        int[] scores = { 4, 7, 2 };
        for (int i = 0; i < scores.Length; i++)
        {
            Player player = manager.CreatePlayer(i + 1, i + 1);
            player.score = scores[i];
            if (i == 1)
                player.SetWinner();
        }

        manager.GoToVersusEnd();
        Engine.Frames(100);
        for (int i = 0; i < 3; i++)
            Assert.Equal(scores[i].ToString(), Find<TextMeshProUGUI>("Canvas/PlayerImage" + (i + 1) + "/Score/Text").text);
        // A player who lost poses in KukuIdle, the winner shows FullCup, and the fourth image,
        // which has no player, is hidden.
        Assert.True(Find<Animator>("Canvas/PlayerImage1").GetCurrentAnimatorStateInfo(0).IsName("KukuIdle"));
        Assert.True(Find<Animator>("Canvas/PlayerImage2").GetCurrentAnimatorStateInfo(0).IsName("FullCup"));
        Assert.False(Find<Animator>("Canvas/PlayerImage4").gameObject.activeSelf);

        Press(KeyCode.Return);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
    }
}
