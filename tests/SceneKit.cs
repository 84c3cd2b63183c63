using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

// Small scenes for the gameplay tests: just the objects the game's code looks up, built as a loaded scene holds
// them (under an inactive root, fields set, then activated). Positions are local (roots stay at the origin).
// Tiles are 1 unit. The game's ladder checks expect floors' tops at whole heights (a floor at y -0.5 has its top
// at 0); a character (1.6 tall) stands 0.81 above it.
static class SceneKit
{
    public static GameObject Node(string name, GameObject parent = null, float x = 0f, float y = 0f)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = new Vector3(x, y, 0f);
        return go;
    }

    public static BoxCollider2D Box(GameObject go, float w, float h, string layer, string tag = null, bool trigger = false)
    {
        BoxCollider2D col = go.AddComponent<BoxCollider2D>();
        col.size = new Vector2(w, h);
        col.isTrigger = trigger;
        go.layer = LayerMask.NameToLayer(layer);
        if (tag != null)
            go.tag = tag;
        return col;
    }

    public static GameObject Floor(GameObject parent, float x, float y, float width)
    {
        GameObject go = Node("Floor", parent, x, y);
        Box(go, width, 1f, "Floor", "Floor");
        return go;
    }

    public static GameObject Block(GameObject parent, float x, float y)
    {
        GameObject go = Node("Block", parent, x, y);
        Box(go, 1f, 1f, "Wall", "Block");
        return go;
    }

    // From the top of a floor to the top of the floor above
    public static GameObject Ladder(GameObject parent, float x, float bottom, float top)
    {
        GameObject go = Node("Ladder", parent, x, (bottom + top) / 2f);
        Box(go, 0.5f, top - bottom, "Ladder", "Ladder", true);
        return go;
    }

    // The example's main scene built and started (after Engine.Reset), waiting in "PressStart"; fill puts into each
    // scene loaded the objects it holds
    public static GameManager Launch(System.Action<string> fill)
    {
        GameManager manager = MainScene.Build();
        SceneManager.sceneLoaded += (scene, mode) => fill(scene.name);
        Engine.Frames(100);
        return manager;
    }

    // Loads a scene of the build list additively and makes it active: what is created next goes into it
    public static void Load(string name)
    {
        SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
        Engine.Frame();
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(name));
    }

    // A level "Root": a long floor (top 0), the four spawns 2 apart from x (y above the floor), one flower far away
    // so that it plays until told otherwise; set gives the level its fields before it wakes
    public static T Level<T>(float x = 0f, float y = 0.81f, System.Action<T> set = null) where T : BaseLevel
    {
        GameObject root = Node("Root");
        root.SetActive(false);
        Floor(root, 0f, -0.5f, 20f);
        for (int i = 0; i < GameManager.maxNbPlayer; i++)
            Node("Spawn" + (i + 1), root, x + 2f * i, y).AddComponent<Register>();
        GameObject flower = Node("Flower", root, 20f, 20f);
        Box(flower, 1f, 1f, "Stepable", "Flower");
        flower.AddComponent<Animator>();
        flower.AddComponent<FlowerBlock>();
        T level = root.AddComponent<T>();
        set?.Invoke(level);
        root.SetActive(true);
        return level;
    }

    // Players on controllers 0.. with these characters, then the level of the mode until it plays (GameManager
    // spawns their avatars at its "Spawn1".."Spawn4")
    public static BaseLevel Play(GameManager manager, PlayMode mode, params int[] characters)
    {
        manager.playMode = mode;
        manager.superPowerAllowed = true; // the versus menu's default
        for (int i = 0; i < characters.Length; i++)
            manager.CreatePlayer(i, characters[i]);
        manager.GoToLevel(mode == PlayMode.COOP ? GameManager.firstSwampLevel : 0);
        for (int i = 0; i < 300 && (BaseLevel.current == null || !BaseLevel.current.playing); i++)
            Engine.Frame();
        Engine.Frames(2); // the avatars end their appearing
        return BaseLevel.current;
    }

    public static Avatar Avatar(int id)
    {
        return GameManager.instance.GetPlayer(id).avatarComponent;
    }

    // The game launched ("Game" as the versus kit fills it) and played in co-op by the players of the characters:
    // the first swamp level, that make builds when it loads; gives its root
    public static GameObject Stage(System.Action make, params int[] characters)
    {
        GameManager manager = Launch(scene =>
        {
            if (scene == "Level_Swamp_1")
                make();
            else
                VersusKit.Fill(scene);
        });
        return Play(manager, PlayMode.COOP, characters).gameObject;
    }

    // A playing level and the avatar of the character (1 Praline/Kuku, 2 Vanille/Cuicui, 3 Réglisse, 4 Anis/Jack)
    // standing at x on its floor
    public static T Stage<T>(int character, out GameObject root, float x = 0f) where T : Avatar
    {
        root = Stage(() => Level<Level>(x), character);
        return (T)Avatar(0);
    }

    // A walking body: physics box on the root, hit box "Body", "Pivot/Sprite"; left inactive for its fields
    public static GameObject Character(GameObject parent, string name, float x, float y)
    {
        GameObject go = Node(name, parent, x, y);
        go.SetActive(false);
        Box(go, 0.8f, 1.6f, "Character");
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<Animator>();
        Node("Sprite", Node("Pivot", go)).AddComponent<SpriteRenderer>();
        Box(Node("Body", go), 0.8f, 1.6f, "Body", null, true);
        return go;
    }

    public static Character Activate(GameObject enemy)
    {
        enemy.SetActive(true);
        Engine.Frames(2);
        return enemy.GetComponent<Character>();
    }

    // A walking enemy: Character and the move trait M, to be given its other traits
    public static GameObject Enemy<M>(GameObject parent, float x, float y, float speed = 3f, bool direction = true) where M : BaseMoveTrait
    {
        GameObject go = Character(parent, typeof(M).Name, x, y);
        go.transform.rotation = direction ? Quaternion.identity : new Quaternion(0f, 1f, 0f, 0f);
        go.AddComponent<SortingGroup>();
        go.AddComponent<Character>();
        M move = go.AddComponent<M>();
        move.normalGroundVelocity = move.normalAirVelocity = speed;
        move.normalGroundAcceleration = move.normalGroundDeceleration = 100f;
        move.normalAirAcceleration = move.normalAirDeceleration = 100f;
        move.gravity = 40f;
        move.maxFallVelocity = 15f;
        if (move is BaseMoveLadderTrait ladder)
        {
            ladder.ladderVelocity = 5f;
            ladder.ladderTolerance = 0.3f;
        }
        return go;
    }

    // The common enemy: EnemyTrait (appear, death, taunt) and the hit trait H
    public static GameObject Enemy<H, M>(GameObject parent, float x, float y, float speed = 3f, bool direction = true) where H : Component where M : BaseMoveTrait
    {
        GameObject go = Enemy<M>(parent, x, y, speed, direction);
        go.AddComponent<EnemyTrait>().deathTime = 0.1f;
        go.AddComponent<H>();
        return go;
    }

    public static bool Achieved(string name)
    {
        Steamworks.SteamUserStats.GetAchievement(name, out bool achieved);
        return achieved;
    }

    public static void Press(KeyCode key, int frames = 1)
    {
        Input.SetKey(key, true);
        Engine.Frames(frames);
        Input.SetKey(key, false);
    }
}
