/*
 * Builds, as each scene loads, the objects the versus tests need. Launch passes Fill to
 * SceneKit.Launch, which hooks it to sceneLoaded, so each scene GameManager loads goes through
 * Fill: "Game" gets the HUD and pools, arenas get a level with a short count-down, and anything
 * else goes to Scenes.Fill. Parents are built inactive with their fields set, then activated, so
 * components wake with those values. Place, Walk and Hud then act on the playing level and its
 * HUD.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using static SceneKit;

// The game run from the example's main scene: GameManager loads "Game" and the levels, filled here as the scenes hold
// them (HUD, pools, arenas with their spawns, floor and flowers). A level's floor top is at 0.5, spawns at x -4, 0, 4, 8.
static class VersusKit
{
    // The main scene built and started (after Engine.Reset), waiting in "PressStart"
    public static GameManager Launch()
    {
        // The Fill handler is hooked up before the 100 frames run, so "Game" is already filled
        // when this returns. playDuration is set after that but before Play asks for a level.
        GameManager manager = SceneKit.Launch(Fill);
        manager.playDuration = 30f;
        return manager;
    }

    public static void Fill(string scene)
    {
        // "Level_Swamp_1" is matched by its full name and the others by prefix;
        // "Level_DeathMatch_2", for example, becomes a DeathMatchLevel with a 0.1 s count-down.
        if (scene == "Game")
            Game();
        else if (scene == "Level_Swamp_1")
            Arena<Level>(scene);
        else if (scene.StartsWith("Level_TimeAttack_"))
            Arena<TimeAttackLevel>(scene).countDownTime = 0.1f;
        else if (scene.StartsWith("Level_DeathMatch_"))
            Arena<DeathMatchLevel>(scene).countDownTime = 0.1f;
        else
            Scenes.Fill(scene);
    }

    // "Game": the power managers, the pools, the HUD (co-op and versus player HUDs, count-down, timer shown by it)
    static void Game()
    {
        // The canvas from Scenes.Game must already hold "CoopHud" and "VersusHud", or the Find
        // calls below return null and throw on .gameObject.
        GameObject canvas = Scenes.Game();
        Pools(Node("Pools"));

        GameObject coop = canvas.transform.Find("CoopHud").gameObject;
        GameObject versus = canvas.transform.Find("VersusHud").gameObject;
        // Versus gets a HUD for every possible player, while co-op gets only two.
        for (int i = 0; i < GameManager.maxNbPlayer; i++)
            PlayerHud(versus, i);
        PlayerHud(coop, 0);
        PlayerHud(coop, 1);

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
        // The RectTransform is given at creation so the object is a UI element, and the false in
        // SetParent keeps its local layout instead of its world position.
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static void PlayerHud(GameObject parent, int id)
    {
        // Ids are zero-based, so id 0 gives "PlayerHud1", the name the tests' HUD paths rely on.
        GameObject go = Rect("PlayerHud" + (id + 1), parent);
        go.AddComponent<Animator>();
        GameObject opened = Rect("Opened", go);
        Rect("LifeNum", opened).AddComponent<TextMeshProUGUI>();
        foreach (string image in new[] { "Avatar", "LifeCounterIcon", "LifeLockedIcon", "FlowerCounterIcon", "PowerGauge", "PowerGaugeLock" })
            Rect(image, opened).AddComponent<Image>();
        Rect("PowerUp", Rect("PowerUpScale", opened)).AddComponent<Image>();
        PlayerHud hud = go.AddComponent<PlayerHud>();
        hud.playerId = id;
        // There are three separate 1×1 sprites, so a test can tell by reference which one the slot
        // shows.
        hud.powerUpSprites = new Sprite[3];
        for (int i = 0; i < 3; i++)
            hud.powerUpSprites[i] = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
    }

    // An arena "Root" with its music: a long floor, four registered spawns, flowers at x -2, 2 and 12, power-up spawns
    // at -6 and 6 (unused until the level is given a maximum)
    static T Arena<T>(string scene) where T : BaseLevel
    {
        GameObject root = Node("Root");
        root.SetActive(false);
        // The floor is 1 tall and centred at y 0, so its top is at 0.5. The spawns sit at 0.5 +
        // 0.81 = 1.31, at x = -4 + 4i, which gives -4, 0, 4 and 8.
        Floor(root, 0f, 0f, 30f);
        for (int i = 0; i < GameManager.maxNbPlayer; i++)
            Node("Spawn" + (i + 1), root, -4f + 4f * i, 1.31f).AddComponent<Register>();
        Flower(root, -2f);
        Flower(root, 2f);
        Flower(root, 12f);
        // These are found by their tag and stay unused until the level has a maximum of power-ups.
        Node("PowerUpSpawn", root, -6f, 1f).tag = "PowerUpSpawn";
        Node("PowerUpSpawn", root, 6f, 1f).tag = "PowerUpSpawn";
        T level = root.AddComponent<T>();
        // This is a one-second mono clip at 44100 Hz named after the scene, so the music tests can
        // compare the playing clip with BaseLevel.current.loop.
        level.loop = AudioClip.Create(scene, 44100, 1, 44100, false);
        root.SetActive(true);
        return level;
    }

    // A flower block set in the floor
    public static FlowerBlock Flower(GameObject root, float x)
    {
        // Centred at y 0, the 1-unit block fills the floor's thickness, so its top is flush with
        // the floor top at 0.5.
        GameObject go = Node("Flower", root, x, 0f);
        Box(go, 1f, 1f, "Stepable", "Flower");
        go.AddComponent<Animator>();
        return go.AddComponent<FlowerBlock>();
    }

    // The pools the avatars take their ladders and power-ups from, keyed by their prefab's name
    static void Pools(GameObject parent)
    {
        // There is one ladder per possible player.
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
        Pool(parent, "PowerUp", 2, go => PowerUpParts(go));
    }

    static void Pool(GameObject parent, string name, int nb, System.Action<GameObject> make)
    {
        // The pool stays inactive while its children and Pool are added, so Pool wakes with prefab
        // and nb already set. Its children are named after the pool's key, without the "Pool"
        // suffix.
        GameObject go = Node(name + "Pool", parent);
        go.SetActive(false);
        for (int i = 0; i < nb; i++)
            make(Node(name, go));
        Pool pool = go.AddComponent<Pool>();
        // The prefab is a bare object carrying only the name; the parts are on the children built
        // above.
        pool.prefab = Engine.Prefab(new GameObject(name));
        pool.nb = nb;
        go.SetActive(true);
    }

    static void Sounds(GameObject go, params string[] names)
    {
        foreach (string name in names)
            MainScene.AddSound(go, name);
    }

    // A power-up lying at x on the floor
    public static PowerUp PowerUp(GameObject parent, float x, PowerUpType type)
    {
        // At y 1, the 0.5 box spans 0.75 to 1.25, just above the floor top. forcedType is set
        // while the object is inactive, so it is in place when PowerUp wakes.
        GameObject go = Node("PowerUp", parent, x, 1f);
        go.SetActive(false);
        PowerUp powerUp = PowerUpParts(go);
        powerUp.forcedType = type;
        go.SetActive(true);
        return powerUp;
    }

    static PowerUp PowerUpParts(GameObject go)
    {
        Box(go, 0.5f, 0.5f, "Default", null, true);
        go.AddComponent<Animator>();
        Sounds(go, "GetSound", "LaughSound");
        PowerUp powerUp = go.AddComponent<PowerUp>();
        // The short times keep the tests' frame counts small.
        powerUp.disappearTime = powerUp.tauntTime = 0.1f;
        return powerUp;
    }

    public static T Hud<T>(string path) where T : Component
    {
        return HudManager.instance.transform.Find("HudCanvas/" + path).GetComponent<T>();
    }

    // The avatar of the player id standing at x (versus spawns are shuffled)
    public static Avatar Place(int id, float x)
    {
        Avatar avatar = Avatar(id);
        // This uses the spawns' height, floor top 0.5 plus 0.81. Tests place avatars by id because
        // spawns don't fix who stands where.
        avatar.position = new Vector2(x, 1.31f);
        return avatar;
    }

    // Controller 0 (arrows) or n (its stick) pushed left or right until done
    public static void Walk(int controller, float direction, System.Func<bool> done)
    {
        // Controller 0 uses the arrows. Any other controller n sets its axis "Joystick{n}Axis1" to
        // the direction, so controller 1 walking right sets "Joystick1Axis1" to 1.
        KeyCode arrow = direction > 0f ? KeyCode.RightArrow : KeyCode.LeftArrow;
        string axis = "Joystick" + controller + "Axis1";
        if (controller == 0)
            Input.SetKey(arrow, true);
        else
            Input.SetAxis(axis, direction);
        // The loop is capped at 200 frames and a condition never met simply ends it without an
        // error. One test relies on this by passing () => false to walk for a fixed time.
        for (int i = 0; i < 200 && !done(); i++)
            Engine.Frame();
        // The input is released, then five more frames run before the caller reads positions.
        if (controller == 0)
            Input.SetKey(arrow, false);
        else
            Input.SetAxis(axis, 0f);
        Engine.Frames(5);
    }
}
