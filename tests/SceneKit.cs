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

    // For InputTests until it is rewritten; the others call MainScene.AddSound
    public static Sound Sound(GameObject parent, string name) => MainScene.AddSound(parent, name);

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

    // The main and game scenes' objects that gameplay reaches through X.instance, then a level scene made active
    public static void Game(string levelScene = "Level_Test")
    {
        SceneManager.SetBuildScenes("Main", "Game", levelScene);
        InputManager.instance._Init();

        GameObject main = Node("Managers");
        main.AddComponent<TimeManager>();
        GameManager gm = main.AddComponent<GameManager>();
        gm.enabled = false; // its menus and scene switches are other tests' business
        gm.playMode = PlayMode.COOP;
        gm.levelAppearTime = 0.02f;
        gm.levelWinTime = 0.02f;

        Load("Game");
        Scenes.Game();

        Load(levelScene);
        SteamManager.Update();
        TimeManager.instance.locked = false;
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("Character"), LayerMask.NameToLayer("Character"));
    }

    // A level root with one flower far away, so that it plays until told otherwise
    public static T Level<T>(string name = "Level") where T : BaseLevel
    {
        GameObject root = Node(name);
        root.SetActive(false);
        GameObject flower = Node("Flower", root, 20f, 20f);
        Box(flower, 1f, 1f, "Stepable", "Flower");
        flower.AddComponent<Animator>();
        flower.AddComponent<FlowerBlock>();
        T level = root.AddComponent<T>();
        root.SetActive(true);
        return level;
    }

    public static void Play(BaseLevel level)
    {
        level.PreKick();
        level.Kick();
        for (int i = 0; i < 200 && !level.playing; ++i)
            Engine.Frame();
    }

    // A walking body: physics box on the root, hit box "Body", "Pivot/Sprite"; left inactive for its fields
    public static GameObject Character(GameObject parent, string name, float x, float y, string bodyTag = null)
    {
        GameObject go = Node(name, parent, x, y);
        go.SetActive(false);
        Box(go, 0.8f, 1.6f, "Character");
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<Animator>();
        Node("Sprite", Node("Pivot", go)).AddComponent<SpriteRenderer>();
        Box(Node("Body", go), 0.8f, 1.6f, "Body", bodyTag, true);
        return go;
    }

    // A player of the character (1 Praline/Kuku, 2 Vanille/Cuicui, 3 Réglisse, 4 Anis/Jack) and its avatar, unspawned
    public static T Avatar<T>(GameObject parent, int character) where T : Avatar
    {
        Player player = GameManager.instance.CreatePlayer(0, character);
        GameObject go = Object.Instantiate(MainScene.AvatarPrefab<T>(character), parent.transform);
        go.name = typeof(T).Name;
        T avatar = go.GetComponent<T>();
        player.avatarGameObject = go;
        player.avatarComponent = avatar;
        avatar.player = player;
        return avatar;
    }

    // A playing level with a long floor (top at 0) and the avatar of the character standing at x
    public static T Stage<T>(int character, out GameObject root, float x = 0f) where T : Avatar
    {
        Game();
        Level level = Level<Level>();
        root = level.gameObject;
        Floor(root, 0f, -0.5f, 20f);
        T avatar = Avatar<T>(root, character);
        Play(level);
        Spawn(avatar, x, 0.81f);
        return avatar;
    }

    public static Character Activate(GameObject enemy)
    {
        enemy.SetActive(true);
        Engine.Frames(2);
        return enemy.GetComponent<Character>();
    }

    // What GameManager does for a player the level asked for (SpawnAllPlayers, then its next Update)
    public static void Spawn(Avatar avatar, float x, float y)
    {
        avatar.transform.position = new Vector3(x, y, 0f);
        avatar.gameObject.SetActive(true);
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

    // The music and count-down that the bonus and boss levels end with
    public static void Music()
    {
        GameObject go = Node("Music");
        go.SetActive(false);
        MusicManager music = go.AddComponent<MusicManager>();
        music.introSource1 = go.AddComponent<AudioSource>();
        music.introSource2 = go.AddComponent<AudioSource>();
        music.loopSource1 = go.AddComponent<AudioSource>();
        music.loopSource2 = go.AddComponent<AudioSource>();
        music.snapshot0 = new UnityEngine.Audio.AudioMixerSnapshot(new UnityEngine.Audio.AudioMixer(), "Snapshot");
        go.SetActive(true);
        GameObject menuSounds = Node("MenuSounds");
        menuSounds.SetActive(false);
        menuSounds.AddComponent<MenuSoundManager>(); // only its fade time is read
        GameObject countDown = new GameObject("HudCountDown", typeof(RectTransform));
        countDown.AddComponent<Animator>();
        countDown.AddComponent<AudioSource>();
        countDown.AddComponent<HudCountDown>();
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
