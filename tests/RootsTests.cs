using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[Collection("Engine")]
public class RootsTests
{
    // The game launched and waiting in "PressStart"; the scenes visited hold what fill puts in them.
    static GameManager Launch()
    {
        Engine.Reset();
        GameManager manager = MainScene.Build();
        SceneManager.sceneLoaded += (scene, mode) => Fill(scene.name);
        Engine.Frames(100);
        return manager;
    }

    static void Fill(string scene)
    {
        switch (scene)
        {
            case "PressStart":
                Scenes.Root<PressStart>();
                break;
            case "Title":
                Title.Build();
                break;
            case "Game":
                GameObject hud = new GameObject("Hud");
                GameObject canvas = MainScene.Child("HudCanvas", hud);
                MainScene.Child("CoopHud", canvas);
                MainScene.Child("VersusHud", canvas);
                hud.AddComponent<HudManager>();
                break;
            case "Level_Castle_1":
                // A level played as long as its flower is not claimed
                GameObject root = new GameObject("Root");
                root.SetActive(false);
                GameObject flower = MainScene.Child("Flower", root);
                flower.tag = "Flower";
                flower.AddComponent<Animator>();
                flower.AddComponent<FlowerBlock>();
                root.AddComponent<Level>();
                root.SetActive(true);
                break;
            case "TimeDisplay":
                Wake(Root<TimeDisplay>(new[] { "Swamp", "Castle", "Pyramid", "Ice", "Forest", "Boss", "Deaths", "Continues", "Cheat" }));
                break;
            case "VersusEnd":
                GameObject images = Root<VersusEnd>(new string[0]);
                for (int i = 1; i <= 4; i++)
                {
                    GameObject image = MainScene.Child("PlayerImage" + i, images);
                    image.AddComponent<Animator>();
                    MainScene.Child("Text", MainScene.Child("Score", image)).AddComponent<TextMeshProUGUI>();
                    image.AddComponent<PlayerImage>().playerIndex = i - 1;
                    image.transform.Find("Score").gameObject.SetActive(false);
                }
                Wake(images);
                break;
        }
    }

    // A root registered as "Root", with texts under "Canvas"; gives the canvas, to fill before the root wakes.
    static GameObject Root<T>(string[] texts) where T : Component
    {
        GameObject go = new GameObject("Root");
        go.SetActive(false);
        go.AddComponent<Register>();
        go.AddComponent<T>();
        GameObject canvas = MainScene.Child("Canvas", go);
        foreach (string text in texts)
            MainScene.Child(text, canvas).AddComponent<TextMeshProUGUI>();
        return canvas;
    }

    static void Wake(GameObject canvas)
    {
        canvas.transform.parent.gameObject.SetActive(true);
    }

    static T Find<T>(string path) where T : Component
    {
        return Register.FindInActive("Root").transform.Find(path).GetComponent<T>();
    }

    static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Engine.Frame();
        Input.SetKey(key, false);
        Engine.Frames(100);
    }

    // A2: only START leaves "PressStart"; the title's menus follow the gamepad that pressed it.
    [Fact]
    public void StartOnAGamepadReachesTitleWithThatController()
    {
        GameManager manager = Launch();
        Press(KeyCode.Joystick2Button0);
        Assert.Equal("PressStart", SceneManager.GetActiveScene().name);

        Press(KeyCode.Joystick2Button7);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
        Assert.False(SceneManager.GetSceneByName("PressStart").isLoaded);
        Assert.Equal(2, manager.initialController);
        Assert.Equal(2, InputModule.instance.controller);
    }

    // B8: after playing in the castle, the time summary shows what GameManager counted; SUBMIT returns to the title.
    [Fact]
    public void TimeDisplayShowsTheTimesGameManagerCounted()
    {
        GameManager manager = Launch();
        manager.playMode = PlayMode.COOP;
        manager.firstLevel = GameManager.firstCastleLevel;
        manager.GoToFirstLevel();
        Engine.Frames(250);
        manager.nbDeath = 3;
        manager.hasCheat = true;

        manager.GoToTimeDisplay();
        Engine.Frames(100);
        int seconds = (int)manager.castleTime;
        Assert.InRange(seconds, 2, 9);
        Assert.Equal("00:0" + seconds, Find<TextMeshProUGUI>("Canvas/Castle").text);
        Assert.Equal("--:--", Find<TextMeshProUGUI>("Canvas/Swamp").text);
        Assert.Equal("3", Find<TextMeshProUGUI>("Canvas/Deaths").text);
        Assert.Equal("0", Find<TextMeshProUGUI>("Canvas/Continues").text);
        Assert.True(Register.FindInActive("Root").transform.Find("Canvas/Cheat").gameObject.activeSelf);

        Press(KeyCode.Return);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
    }

    // D5: a time attack won by one of three players: scores, the winner's cup, the others' poses; unused images hidden.
    [Fact]
    public void VersusEndShowsScoresAndTheWinner()
    {
        GameManager manager = Launch();
        manager.playMode = PlayMode.TIME_ATTACK;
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
        Assert.True(Find<Animator>("Canvas/PlayerImage1").GetCurrentAnimatorStateInfo(0).IsName("KukuIdle"));
        Assert.True(Find<Animator>("Canvas/PlayerImage2").GetCurrentAnimatorStateInfo(0).IsName("FullCup"));
        Assert.False(Find<Animator>("Canvas/PlayerImage4").gameObject.activeSelf);

        Press(KeyCode.Return);
        Assert.Equal("Title", SceneManager.GetActiveScene().name);
    }
}
