using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static SceneKit;

// The campaign's scenes as the game's code looks them up, built when GameManager loads them: each holds "Root"
// (Register + the scene's IRoot) and what that root reaches; levels hold "Spawn1".."Spawn4" and their flowers.
static class CampaignKit
{
    // The game launched (after Engine.Reset) and waiting in "PressStart", a co-op story with a player per
    // character given (controller 0 is the keyboard, then the gamepads).
    public static GameManager Launch(params int[] characters)
    {
        GameManager manager = SceneKit.Launch(Fill);
        manager.playMode = PlayMode.COOP;
        manager.initialNbLife = manager.nbLifeCoop;
        for (int i = 0; i < characters.Length; i++)
            manager.CreatePlayer(i, characters[i]);
        return manager;
    }

    public static void Fill(string scene)
    {
        if (scene == "Intro")
            Cinematic<IntroCinematic>(5f);
        else if (scene == "Ending")
            Cinematic<EndingCinematic>(1f);
        else if (scene == "Credits")
            Scenes.Credits().slideTime = 30f; // long enough to be skipped
        else if (scene == "TimeDisplay")
            TimeDisplay();
        else if (scene == "GameOver")
            GameOver();
        else if (scene == "Map")
            Map();
        else if (scene.StartsWith("Level_Tuto"))
            Tuto();
        else if (scene.StartsWith("Level_"))
            Level<Level>(-3f);
        else
            Scenes.Fill(scene);
    }

    public static GameObject Root() => Register.FindInActive("Root");

    public static T Find<T>(string path) where T : Component => Root().transform.Find(path).GetComponent<T>();

    public static string Active => SceneManager.GetActiveScene().name;

    // Frames until the scene is the active one and its root kicked (the fader hidden)
    public static void Reach(string scene, int frames = 400)
    {
        for (int i = 0; i < frames && !(Active == scene && Fader.instance.state == UIState.HIDDEN); i++)
            Engine.Frame();
        Assert.Equal(scene, Active);
        Engine.Frames(2);
    }

    public static void Hold(KeyCode key, float seconds)
    {
        Press(key, (int)(seconds / Time.frameStep));
    }

    // Claims every flower of the level being played, for the player of the character
    public static void ClaimAll(int character)
    {
        foreach (IFlower flower in BaseLevel.current.flowers)
            flower.Claim(character);
    }

    // A tutorial level has a second flower and the sprite showing the LADDER key
    static void Tuto()
    {
        GameObject root = Level<TutoLevel>(-3f).gameObject;
        GameObject flower = Node("Flower", root, -20f, 20f);
        Box(flower, 1f, 1f, "Stepable", "Flower");
        flower.AddComponent<Animator>();
        flower.AddComponent<FlowerBlock>();
        GameObject sprite = Node("TutoSprite", root);
        sprite.AddComponent<TextMeshPro>();
        sprite.AddComponent<TutoSprite>().button = GameButton.LADDER;
    }

    // A root registered as "Root" with the scene's IRoot, left inactive until filled
    public static T Root<T>(out GameObject canvas) where T : Component
    {
        GameObject go = Node("Root");
        go.SetActive(false);
        go.AddComponent<Register>();
        canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.transform.SetParent(go.transform, false);
        return go.AddComponent<T>();
    }

    public static void Wake(Component root) => root.gameObject.SetActive(true);

    static void Cinematic<T>(float duration) where T : Cinematic
    {
        T cinematic = Root<T>(out GameObject canvas);
        SkipButton(canvas);
        cinematic.duration = duration;
        Wake(cinematic);
    }

    static void SkipButton(GameObject canvas)
    {
        GameObject skip = Node("SkipButton", canvas);
        skip.AddComponent<Image>();
        skip.SetActive(false);
    }

    static void TimeDisplay()
    {
        TimeDisplay display = Root<TimeDisplay>(out GameObject canvas);
        foreach (string text in new[] { "Swamp", "Castle", "Pyramid", "Ice", "Forest", "Boss", "Deaths", "Continues" })
            Node(text, canvas).AddComponent<TextMeshProUGUI>();
        Node("Cheat", canvas);
        Wake(display);
    }

    static void GameOver()
    {
        GameOver gameOver = Root<GameOver>(out GameObject canvas);
        gameOver.gameObject.AddComponent<AudioSource>();
        for (int i = 1; i <= 2; i++)
        {
            GameObject image = new GameObject("PlayerImage" + i, typeof(RectTransform));
            image.transform.SetParent(canvas.transform, false);
            image.AddComponent<Animator>();
            image.AddComponent<AudioSource>();
            image.AddComponent<PlayerImage>().playerIndex = i - 1;
        }
        Node("RetryButton", canvas).AddComponent<Button>().onClick.AddListener(gameOver.OnRetryClicked);
        Node("MenuButton", canvas, 0f, -1f).AddComponent<Button>().onClick.AddListener(gameOver.OnReturnToMenuClicked);
        gameOver.retryTime = gameOver.menuTime = 0.5f;
        Wake(gameOver);
    }

    // The map: a dot for the tutorial, then a one-dot path per world 2 units apart; the four characters' tokens
    static Map Map()
    {
        GameObject root = Node("Root");
        root.SetActive(false);
        root.AddComponent<Animator>();
        root.AddComponent<AudioSource>();
        GameObject canvas = Node("Canvas", root);
        canvas.AddComponent<Canvas>();
        Node("Text", Node("Helper", canvas)).AddComponent<TextMeshProUGUI>();
        Map map = root.AddComponent<Map>();
        map.tutoPoint = Dot(root, 0);
        map.swampPaht = new[] { Dot(root, 1) };
        map.castlePaht = new[] { Dot(root, 2) };
        map.pyramidPaht = new[] { Dot(root, 3) };
        map.icePaht = new[] { Dot(root, 4) };
        map.forestPaht = new[] { Dot(root, 5) };
        map.towerPaht = new[] { Dot(root, 6) };
        map.praline = Node("Praline", root).transform;
        map.vanille = Node("Vanille", root).transform;
        map.anis = Node("Anis", root).transform;
        map.reglisse = Node("Reglisse", root).transform;
        map.characterVelocity = 10f;
        map.goDelay = map.goTime = 0.2f;
        root.SetActive(true);
        return map;
    }

    static MapDot Dot(GameObject root, int position)
    {
        GameObject go = Node("Dot" + position, root, 2f * position, 0f);
        go.AddComponent<Animator>();
        go.AddComponent<AudioSource>();
        return go.AddComponent<MapDot>();
    }
}
