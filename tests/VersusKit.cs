using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static SceneKit;

// The game run from the example's main scene: GameManager loads "Game" and the levels, filled here as the scenes hold
// them (HUD, pools, arenas with their spawns, floor and flowers). A level's floor top is at 0.5, spawns at x -4, 0, 4, 8.
static class VersusKit
{
    public static GameManager Launch()
    {
        Engine.Reset();
        GameManager manager = MainScene.Build();
        // the avatars as the game's power-ups and shooters meet them: the physics box on "Character", meeting only
        // the terrain, and the hit box "Body" tagged "Player"
        int layer = LayerMask.NameToLayer("Character");
        foreach (GameObject prefab in manager.avatarPrefabs)
        {
            prefab.layer = layer;
            prefab.transform.Find("Body").tag = "Player";
        }
        Physics2D.IgnoreLayerCollision(layer, layer);
        Physics2D.IgnoreLayerCollision(layer, LayerMask.NameToLayer("Default"));
        SceneManager.sceneLoaded += (scene, mode) => Fill(scene.name);
        Engine.Frames(100);
        manager.playDuration = 30f;
        return manager;
    }

    // Players on controllers 0.. with these characters, then the level of the mode until it plays
    public static BaseLevel Play(GameManager manager, PlayMode mode, params int[] characters)
    {
        manager.playMode = mode;
        manager.superPowerAllowed = true; // the versus menu's default
        for (int i = 0; i < characters.Length; i++)
            manager.CreatePlayer(i, characters[i]);
        manager.GoToLevel(mode == PlayMode.COOP ? GameManager.firstSwampLevel : 0);
        for (int i = 0; i < 300 && (BaseLevel.current == null || !BaseLevel.current.playing); i++)
            Engine.Frame();
        return BaseLevel.current;
    }

    public static void Fill(string scene)
    {
        if (scene == "Game")
            Game();
        else if (scene == "Level_Swamp_1")
            Arena<Level>();
        else if (scene.StartsWith("Level_TimeAttack_"))
            Arena<TimeAttackLevel>().countDownTime = 0.1f;
        else if (scene.StartsWith("Level_DeathMatch_"))
            Arena<DeathMatchLevel>().countDownTime = 0.1f;
        else
            Scenes.Fill(scene);
    }

    static void Game()
    {
        GameObject game = Node("Gameplay");
        game.AddComponent<CuicuiPower>();
        game.AddComponent<SuperPowerAnimationManager>().duration = 0.1f;
        Pools(Node("Pools"));

        GameObject hud = Node("Hud");
        GameObject canvas = Node("HudCanvas", hud);
        GameObject coop = Node("CoopHud", canvas);
        GameObject versus = Node("VersusHud", canvas);
        for (int i = 0; i < GameManager.maxNbPlayer; i++)
            PlayerHud(versus, i);
        PlayerHud(coop, 0);
        PlayerHud(coop, 1);
        hud.AddComponent<HudManager>();

        GameObject countDown = Rect("HudCountDown", canvas);
        countDown.AddComponent<Animator>();
        countDown.AddComponent<AudioSource>();
        countDown.AddComponent<HudCountDown>();
        GameObject timer = Rect("Timer", canvas);
        timer.SetActive(false);
        Rect("Text", timer).AddComponent<TextMeshProUGUI>();
        timer.AddComponent<AudioSource>();
        timer.AddComponent<Animator>();
        timer.AddComponent<HudTimer>();
    }

    static GameObject Rect(string name, GameObject parent)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static void PlayerHud(GameObject parent, int id)
    {
        GameObject go = Rect("PlayerHud" + (id + 1), parent);
        go.AddComponent<Animator>();
        GameObject opened = Rect("Opened", go);
        Rect("LifeNum", opened).AddComponent<TextMeshProUGUI>();
        foreach (string image in new[] { "Avatar", "LifeCounterIcon", "LifeLockedIcon", "FlowerCounterIcon", "PowerGauge", "PowerGaugeLock" })
            Rect(image, opened).AddComponent<Image>();
        Rect("PowerUp", Rect("PowerUpScale", opened)).AddComponent<Image>();
        PlayerHud hud = go.AddComponent<PlayerHud>();
        hud.playerId = id;
        hud.powerUpSprites = new Sprite[3];
        for (int i = 0; i < 3; i++)
            hud.powerUpSprites[i] = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
    }

    // An arena "Root": a long floor, four registered spawns, flowers at x -2, 2 and 12
    static T Arena<T>() where T : BaseLevel
    {
        GameObject root = Node("Root");
        root.SetActive(false);
        Floor(root, 0f, 0f, 30f);
        for (int i = 0; i < 4; i++)
            Node("Spawn" + (i + 1), root, -4f + 4f * i, 0.96f).AddComponent<Register>();
        Flower(root, -2f);
        Flower(root, 2f);
        Flower(root, 12f);
        T level = root.AddComponent<T>();
        root.SetActive(true);
        return level;
    }

    // A flower block set in the floor
    public static FlowerBlock Flower(GameObject root, float x)
    {
        GameObject go = Node("Flower", root, x, 0f);
        Box(go, 1f, 1f, "Stepable", "Flower");
        go.AddComponent<Animator>();
        return go.AddComponent<FlowerBlock>();
    }

    // The pools the avatars take their ladders and power-ups from, keyed by their prefab's name
    static void Pools(GameObject parent)
    {
        Pool(parent, "PlayerLadder", 4, go =>
        {
            Box(go, 1f, 4f, "Ladder", "Ladder", true);
            Node("Sprite", go).AddComponent<SpriteRenderer>();
            go.AddComponent<PlayerLadder>().sprites = new Sprite[4];
        });
        Pool(parent, "Missile", 2, go =>
        {
            Box(go, 0.5f, 0.5f, "Default", null, true);
            go.AddComponent<Rigidbody2D>().isKinematic = true;
            Sounds(go, "BootSound", "ExplodeSound");
            go.AddComponent<SortingGroup>();
            go.AddComponent<Animator>();
            go.AddComponent<IgnoreCollision>();
            Missile missile = go.AddComponent<Missile>();
            missile.velocity = 10f;
            missile.explodeDuration = 0.1f;
        });
        Pool(parent, "Mine", 6, go =>
        {
            go.layer = LayerMask.NameToLayer("Stepable");
            go.AddComponent<Rigidbody2D>().isKinematic = true;
            go.AddComponent<CircleCollider2D>().radius = 0.25f;
            Box(Node("Trigger", go), 0.5f, 0.5f, "Default", null, true);
            Box(Node("FlyingTrigger", go), 0.5f, 0.5f, "Default", null, true);
            Sounds(go, "BootSound", "ExplodeSound");
            go.AddComponent<SortingGroup>();
            go.AddComponent<Animator>();
            Mine mine = go.AddComponent<Mine>();
            mine.gravity = 40f;
            mine.maxFallVelocity = 15f;
            mine.bootTime = 1f;
            mine.timeToLive = 10f;
        });
        Pool(parent, "Bomb", 2, go =>
        {
            go.AddComponent<Rigidbody2D>().isKinematic = true;
            go.AddComponent<CircleCollider2D>().radius = 0.25f;
            Node("Boom", go);
            Node("Base", go).AddComponent<SpriteRenderer>();
            Node("Bomb", go).AddComponent<SpriteRenderer>();
            Sounds(go, "BootSound", "ExplodeSound");
            go.AddComponent<Animator>();
            Bomb bomb = go.AddComponent<Bomb>();
            bomb.gravity = 40f;
            bomb.maxFallVelocity = 15f;
            bomb.bootTime = 1f;
            bomb.radius = 2f;
            bomb.explodeDuration = 0.1f;
        });
    }

    static void Pool(GameObject parent, string name, int nb, System.Action<GameObject> make)
    {
        GameObject go = Node(name + "Pool", parent);
        go.SetActive(false);
        for (int i = 0; i < nb; i++)
            make(Node(name, go));
        Pool pool = go.AddComponent<Pool>();
        pool.prefab = Engine.Prefab(new GameObject(name));
        pool.nb = nb;
        go.SetActive(true);
    }

    static void Sounds(GameObject go, params string[] names)
    {
        foreach (string name in names)
            Sound(go, name);
    }

    // A power-up lying at x on the floor
    public static PowerUp PowerUp(GameObject parent, float x, PowerUpType type)
    {
        GameObject go = Node("PowerUp", parent, x, 1f);
        go.SetActive(false);
        Box(go, 0.5f, 0.5f, "Default", null, true);
        go.AddComponent<Animator>();
        Sounds(go, "GetSound", "LaughSound");
        PowerUp powerUp = go.AddComponent<PowerUp>();
        powerUp.forcedType = type;
        powerUp.disappearTime = powerUp.tauntTime = 0.1f;
        go.SetActive(true);
        return powerUp;
    }

    public static T Hud<T>(string path) where T : Component
    {
        return HudManager.instance.transform.Find("HudCanvas/" + path).GetComponent<T>();
    }

    public static Avatar Avatar(int id)
    {
        return GameManager.instance.GetPlayer(id).avatarComponent;
    }

    // The avatar of the player id standing at x (versus spawns are shuffled)
    public static Avatar Place(int id, float x)
    {
        Avatar avatar = Avatar(id);
        avatar.position = new Vector2(x, 0.95f);
        return avatar;
    }

    // Controller 0 (arrows) or n (its stick) pushed left or right until done
    public static void Walk(int controller, float direction, System.Func<bool> done)
    {
        KeyCode arrow = direction > 0f ? KeyCode.RightArrow : KeyCode.LeftArrow;
        string axis = "Joystick" + controller + "Axis1";
        Input.SetKey(arrow, controller == 0);
        Input.SetAxis(axis, controller == 0 ? 0f : direction);
        for (int i = 0; i < 200 && !done(); i++)
            Engine.Frame();
        Input.SetKey(arrow, false);
        Input.SetAxis(axis, 0f);
        Engine.Frames(5);
    }
}
