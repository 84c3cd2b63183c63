/*
 * Runs the whole game flow from one MonoBehaviour: it holds the level tables for the three play
 * modes, four player slots and per-world play timers, and moves between scenes through a small
 * state machine. The public GoTo methods only set the next state, either the reused
 * SwitchLevelState or SwitchMenuState. Update steps that state each frame, and the coroutine
 * preloads, loads, unloads and activates scenes behind a fade or a sliding transition. Player
 * slots outlive scene changes, while their avatar objects are detached before unloads and either
 * re-placed at spawn points or destroyed on the way to a menu. Spawn requests are queued in
 * _mustSpawnPlayers and carried out by Update before it steps the state machine.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Pairs a scene with the transition used when entering it; the constructor builds a new Scene
    /// from the name, so repeated names such as the Map entries still get separate Scene objects.
    /// </summary>
    public struct Level
    {
        public Level(string sceneName, Transition t)
        {
            scene = new Scene(sceneName);
            transition = t;
        }

        public Scene scene;
        public Transition transition;
    }

    /// <summary>
    /// FADE hides the swap behind the Fader; each other value slides the new level in from that
    /// side by one levelSize, so RIGHT places it at +x while the old level moves toward -x, and UP
    /// places it at +y.
    /// </summary>
    public enum Transition
    {
        FADE,
        RIGHT,
        LEFT,
        UP,
        DOWN
    }

    /// <summary>
    /// Inclusive index bounds into _coopLevels. Each world range covers nine levels plus its bonus
    /// entry (swamp 8..17 ends on Level_Swamp_Bonus), and the Map entries at 18, 29, 40, 51 and 62
    /// fall between ranges, so no world timer runs there. Update uses these bounds for the timers,
    /// GoToGameOver for the retry point and the level switch for the tutorial flag.
    /// </summary>
    public const int firstTutoLevel = 0;
    public const int lastTutoLevel = 6;
    public const int firstMapLevel = 7;
    public const int firstSwampLevel = 8;
    public const int lastSwampLevel = 17;
    public const int firstCastleLevel = 19;
    public const int lastCastleLevel = 28;
    public const int firstPyramidLevel = 30;
    public const int lastPyramidLevel = 39;
    public const int firstIceLevel = 41;
    public const int lastIceLevel = 50;
    public const int firstForestLevel = 52;
    public const int lastForestLevel = 61;
    public const int firstBossLevel = 63;
    public const int lastBossLevel = 65;

    /// <summary>
    /// Read at character - 1 in InstantiateAllAvatars, so character numbers start at 1 and each one
    /// needs a prefab at that position.
    /// </summary>
    public GameObject[] avatarPrefabs;

    /// <summary>
    /// Size of the player slot array and of the spawn-point rotation; HasPlayer bounds-checks with
    /// the literal 4, which matches this value.
    /// </summary>
    public const int maxNbPlayer = 4;
    /// <summary>
    /// Upper cap on the master's shared life pool when GrantLife adds lives.
    /// </summary>
    public const int maxLife = 999;
    private static GameManager _instance;

    public int nbLifeCoop;
    public PlayableCharacter defaultCharacter;
    /// <summary>
    /// Campaign order used in COOP; _currentIndex, firstLevel and the range constants are all
    /// indices into this array, which holds 67 entries, so its last index is 66.
    /// </summary>
    static Level[] _coopLevels = new Level[] {
        new Level("Level_Tuto_1", Transition.FADE),
        new Level("Level_Tuto_2", Transition.RIGHT),
        new Level("Level_Tuto_3", Transition.RIGHT),
        new Level("Level_Tuto_4", Transition.RIGHT),
        new Level("Level_Tuto_5", Transition.RIGHT),
        new Level("Level_Tuto_6", Transition.RIGHT),
        new Level("Level_Tuto_7", Transition.RIGHT),
        new Level("Map",          Transition.FADE),
        new Level("Level_Swamp_1", Transition.FADE),
        new Level("Level_Swamp_2", Transition.RIGHT),
        new Level("Level_Swamp_3", Transition.RIGHT),
        new Level("Level_Swamp_4", Transition.RIGHT),
        new Level("Level_Swamp_5", Transition.RIGHT),
        new Level("Level_Swamp_6", Transition.RIGHT),
        new Level("Level_Swamp_7", Transition.RIGHT),
        new Level("Level_Swamp_8", Transition.RIGHT),
        new Level("Level_Swamp_9", Transition.RIGHT),
        new Level("Level_Swamp_Bonus", Transition.FADE),
        new Level("Map",          Transition.FADE),
        new Level("Level_Castle_1", Transition.FADE),
        new Level("Level_Castle_2", Transition.RIGHT),
        new Level("Level_Castle_3", Transition.RIGHT),
        new Level("Level_Castle_4", Transition.RIGHT),
        new Level("Level_Castle_5", Transition.UP),
        new Level("Level_Castle_6", Transition.RIGHT),
        new Level("Level_Castle_7", Transition.DOWN),
        new Level("Level_Castle_8", Transition.RIGHT),
        new Level("Level_Castle_9", Transition.UP),
        new Level("Level_Castle_Bonus", Transition.FADE),
        new Level("Map",          Transition.FADE),
        new Level("Level_Pyramid_1", Transition.FADE),
        new Level("Level_Pyramid_2", Transition.RIGHT),
        new Level("Level_Pyramid_3", Transition.RIGHT),
        new Level("Level_Pyramid_4", Transition.DOWN),
        new Level("Level_Pyramid_5", Transition.LEFT),
        new Level("Level_Pyramid_6", Transition.DOWN),
        new Level("Level_Pyramid_7", Transition.RIGHT),
        new Level("Level_Pyramid_8", Transition.DOWN),
        new Level("Level_Pyramid_9", Transition.RIGHT),
        new Level("Level_Pyramid_Bonus", Transition.FADE),
        new Level("Map",          Transition.FADE),
        new Level("Level_Ice_1", Transition.FADE),
        new Level("Level_Ice_2", Transition.RIGHT),
        new Level("Level_Ice_3", Transition.UP),
        new Level("Level_Ice_4", Transition.RIGHT),
        new Level("Level_Ice_5", Transition.UP),
        new Level("Level_Ice_6", Transition.RIGHT),
        new Level("Level_Ice_7", Transition.RIGHT),
        new Level("Level_Ice_8", Transition.UP),
        new Level("Level_Ice_9", Transition.UP),
        new Level("Level_Ice_Bonus", Transition.FADE),
        new Level("Map",          Transition.FADE),
        new Level("Level_Forest_1", Transition.FADE),
        new Level("Level_Forest_2", Transition.RIGHT),
        new Level("Level_Forest_3", Transition.DOWN),
        new Level("Level_Forest_4", Transition.RIGHT),
        new Level("Level_Forest_5", Transition.DOWN),
        new Level("Level_Forest_6", Transition.RIGHT),
        new Level("Level_Forest_7", Transition.RIGHT),
        new Level("Level_Forest_8", Transition.UP),
        new Level("Level_Forest_9", Transition.RIGHT),
        new Level("Level_Forest_Bonus", Transition.FADE),
        new Level("Map",          Transition.FADE),
        new Level("Level_Boss", Transition.FADE),
        new Level("Level_Boss2", Transition.UP),
        new Level("Level_Boss3", Transition.UP),
        new Level("Level_Boss", Transition.UP),
    };
    /// <summary>
    /// Time attack and death match each have one arena per world, and every entry uses FADE, so the
    /// slide branch of SwitchLevelState is never taken in those modes.
    /// </summary>
    static Level[] _timeAttackLevels = new Level[] {
        new Level("Level_TimeAttack_Swamp", Transition.FADE),
        new Level("Level_TimeAttack_Castle", Transition.FADE),
        new Level("Level_TimeAttack_Pyramid", Transition.FADE),
        new Level("Level_TimeAttack_Ice", Transition.FADE),
        new Level("Level_TimeAttack_Forest", Transition.FADE)
    };
    static Level[] _deathMatchLevels = new Level[] {
        new Level("Level_DeathMatch_Swamp", Transition.FADE),
        new Level("Level_DeathMatch_Castle", Transition.FADE),
        new Level("Level_DeathMatch_Pyramid", Transition.FADE),
        new Level("Level_DeathMatch_Ice", Transition.FADE),
        new Level("Level_DeathMatch_Forest", Transition.FADE)
    };

    /// <summary>
    /// Chooses the table for the current playMode; NONE and DEATH_MATCH both reach the last branch
    /// and get _deathMatchLevels, so playMode has to be set before a level index is looked up here.
    /// </summary>
    public Level[] levels
    {
        get
        {
            if (playMode == PlayMode.COOP)
            {
                return _coopLevels;
            }
            else if (playMode == PlayMode.TIME_ATTACK)
            {
                return _timeAttackLevels;
            }
            else
            {
                return _deathMatchLevels;
            }
        }
    }

    /// <summary>
    /// Read at character - 1 by GetCharacterName, matching the 1-based character numbers used for
    /// avatarPrefabs.
    /// </summary>
    string[] _characterNames = {
        "Praline",
        "Vanille",
        "Réglisse",
        "Anis"
    };

    // Scenes
    static Scene _intro = new Scene("Intro");
    static Scene _ending = new Scene("Ending");
    static Scene _credits = new Scene("Credits");
    Scene _pressStartScene = new Scene("PressStart");
    Scene _titleScene = new Scene("Title");
    Scene _gameOverScene = new Scene("GameOver");
    Scene _timeDisplayScene = new Scene("TimeDisplay");
    Scene _versusEndScene = new Scene("VersusEnd");
    /// <summary>
    /// The game scene is loaded next to every level and only unloaded when switching to a menu.
    /// </summary>
    Scene _gameScene = new Scene("Game");

    // Settings
    public float levelSlideTime = 2;
    /// <summary>
    /// Distance in world units by which a slide moves both levels: 35 along x for LEFT and RIGHT,
    /// 22 along y for UP and DOWN. levelSlideTime above is the slide duration in unscaled seconds.
    /// </summary>
    public Vector2 levelSize = new Vector2(35, 22);
    public float levelAppearTime = 1;
    public float levelWinTime = 1;
    public float playDuration;
    public bool superPowerAllowed;
    public bool enemySpawnEnabled;
    /// <summary>
    /// When false, SpawnPlayer treats a death as a plain respawn: no death is counted and no life
    /// is spent.
    /// </summary>
    public bool deathAllowed;

    [Space]

    public int nbPlayer = 1;

    //Camera
    public Camera camera;

    /// <summary>
    /// The fields below are excluded from Unity serialization, so they start at C# defaults or at
    /// what Awake assigns. firstLevel is the coop index GoToFirstLevel and PreloadFirstLevel start
    /// from; GoToGameOver moves it to the start of the world being played.
    /// </summary>
    [NonSerialized]
    public int firstLevel;
    [NonSerialized]
    public bool allowLevelSelection;
    /// <summary>
    /// Selects the level table and the life rules in SpawnPlayer; Awake sets it to NONE.
    /// </summary>
    [NonSerialized]
    public PlayMode playMode;
    [NonSerialized]
    public int initialNbLife;
    [NonSerialized]
    public int initialController;
    [NonSerialized]
    public bool hasCheat;
    /// <summary>
    /// Incremented in SpawnPlayer for each death while deathAllowed is set, in every play mode and
    /// before any life check.
    /// </summary>
    [NonSerialized]
    public int nbDeath;
    public int nbContinue;

    StateMachine _stateMachine;
    /// <summary>
    /// Four fixed slots indexed by player id; a null slot is free, and ids never shift when another
    /// player leaves.
    /// </summary>
    Player[] _players;
    /// <summary>
    /// _currentScene is the level or menu being shown; _previousScene holds the outgoing level
    /// during a slide until it is unloaded; _preloadedScene is a scene whose load was started
    /// early, cleared once it is loaded for real.
    /// </summary>
    Scene _currentScene;
    Scene _previousScene;
    Scene _preloadedScene;
    /// <summary>
    /// Seconds spent in each world, accumulated by Update; -1 marks a timer reset by
    /// GoToFirstLevel.
    /// </summary>
    float _swampTime;
    float _castleTime;
    float _pyramidTime;
    float _iceTime;
    float _forestTime;
    float _bossTime;

    /// <summary>
    /// Set by SpawnPlayer and cleared by Update, which moves that player's avatar to its spawn
    /// point.
    /// </summary>
    bool[] _mustSpawnPlayers;
    /// <summary>
    /// Added to the player id to choose a spawn point; 0 in coop so each slot keeps the same point,
    /// random in the versus modes.
    /// </summary>
    int _spawnSeed;
    /// <summary>
    /// Index into _coopLevels of the level being played, or -1 in menus and in non-coop modes; the
    /// world timers and GoToGameOver read it.
    /// </summary>
    int _currentIndex;
    /// <summary>
    /// Set only after a root's Kick has run; the switch states call Halt on the current root only
    /// while this is set, then clear it.
    /// </summary>
    bool _currentSceneKicked;
    bool _isInLevel;

    public static GameManager instance
    {
        get { return _instance; }
    }

    public float swampTime
    {
        get { return _swampTime; }
    }
    public float castleTime
    {
        get { return _castleTime; }
    }
    public float pyramidTime
    {
        get { return _pyramidTime; }
    }
    public float iceTime
    {
        get { return _iceTime; }
    }
    public float forestTime
    {
        get { return _forestTime; }
    }
    public float bossTime
    {
        get { return _bossTime; }
    }
    public int currentIndex
    {
        get
        {
            return _currentIndex;
        }
    }

    /// <summary>
    /// A negative timer, the -1 written by GoToFirstLevel, is first set to 0 without adding the
    /// frame, so counting starts a frame later: -1 becomes 0, then about 0.016 after one more frame
    /// at 60 fps.
    /// </summary>
    void IncTime(ref float time)
    {
        if (time < 0)
        {
            time = 0;
        }
        else
        {
            time += Time.deltaTime;
        }
    }

    /// <summary>
    /// Walks the occupied player slots without allocating. _i is one past the slot Current returns,
    /// so a default value starts before slot 0; MoveNext skips null slots and returns false once _i
    /// reaches 4. With players in slots 0 and 2 it returns true twice (_i 1 then 3), then false.
    /// Current may only be read after MoveNext returned true.
    /// </summary>
    public struct PlayerEnumerator
    {
        int _i;
        public Player Current => instance._players[_i - 1];
        public bool MoveNext()
        {
            while (true)
            {
                if (_i == GameManager.maxNbPlayer) return false;
                _i++;
                var p = instance._players[_i - 1];
                if (p != null) return true;
            }
        }
        public void Reset() => _i = 0;
    }


    /// <summary>
    /// Finds which known scene is loaded, checking coop levels first, then time attack, death match
    /// and the menu scenes, and records it along with the matching playMode. Returns true only for
    /// a level scene. If no listed scene is loaded, _currentScene and playMode keep their previous
    /// values and false is returned.
    /// </summary>
    bool GetCurrentScene()
    {
        for (int i = 0; i < _coopLevels.Length; i++)
        {
            if (_coopLevels[i].scene.isLoaded)
            {
                _currentScene = _coopLevels[i].scene;
                _currentIndex = i;
                playMode = PlayMode.COOP;
                return true;
            }
        }

        // Reached only when no coop level is loaded, so every other outcome leaves the index at
        // -1.
        _currentIndex = -1;

        for (int i = 0; i < _timeAttackLevels.Length; i++)
        {
            if (_timeAttackLevels[i].scene.isLoaded)
            {
                _currentScene = _timeAttackLevels[i].scene;
                playMode = PlayMode.TIME_ATTACK;
                return true;
            }
        }

        for (int i = 0; i < _deathMatchLevels.Length; i++)
        {
            if (_deathMatchLevels[i].scene.isLoaded)
            {
                _currentScene = _deathMatchLevels[i].scene;
                playMode = PlayMode.DEATH_MATCH;
                return true;
            }
        }

        // Intro, ending and credits keep COOP, while the other menus reset playMode to NONE.
        if (_intro.isLoaded)
        {
            _currentScene = _intro;
            playMode = PlayMode.COOP;
            return false;
        }

        if (_ending.isLoaded)
        {
            _currentScene = _ending;
            playMode = PlayMode.COOP;
            return false;
        }

        if (_credits.isLoaded)
        {
            _currentScene = _credits;
            playMode = PlayMode.COOP;
            return false;
        }

        if (_pressStartScene.isLoaded)
        {
            _currentScene = _pressStartScene;
            playMode = PlayMode.NONE;
            return false;
        }

        if (_titleScene.isLoaded)
        {
            _currentScene = _titleScene;
            playMode = PlayMode.NONE;
            return false;
        }

        if (_gameOverScene.isLoaded)
        {
            _currentScene = _gameOverScene;
            playMode = PlayMode.NONE;
            return false;
        }

        if (_timeDisplayScene.isLoaded)
        {
            _currentScene = _timeDisplayScene;
            playMode = PlayMode.NONE;
            return false;
        }

        if (_versusEndScene.isLoaded)
        {
            _currentScene = _versusEndScene;
            playMode = PlayMode.NONE;
            return false;
        }

        return false;
    }

    /// <summary>
    /// Looks up the object registered as Root, inactive ones included, and returns its IRoot
    /// component, or null when none exists; SwitchMenuState checks for that null.
    /// </summary>
    IRoot GetRoot()
    {
        GameObject rootGo = Register.FindInActive("Root");

        if (rootGo == null)
        {
            return null;
        }

        return rootGo.GetComponent<IRoot>();
    }


    /// <summary>
    /// Calls OnPlayerAdded with the slot id on each IPlayerListener the enumerator yields.
    /// </summary>
    static void NotifyPlayerAdded(int id)
    {
        var e = new Listener.Enumerator<IPlayerListener>();
        while (e.MoveNext())
        {
            e.Current.OnPlayerAdded(id);
        }
    }

    static void NotifyPlayerRemoved(int id)
    {
        var e = new Listener.Enumerator<IPlayerListener>();
        while (e.MoveNext())
        {
            e.Current.OnPlayerRemoved(id);
        }
    }

    //Transition
    static void NotifyTransitionStart(Scene scene)
    {
        // Listeners are enumerated for the given scene's unityScene; both switch paths pass the
        // incoming level, and the fade path sends start and end back to back with no update in
        // between.
        var e = new Listener.Enumerator<ITransitionListener>(scene.unityScene);
        while (e.MoveNext())
        {
            e.Current.OnTransitionStart();
        }
    }

    static void NotifyTransitionUpdate(Scene scene, float ratio)
    {
        var e = new Listener.Enumerator<ITransitionListener>(scene.unityScene);
        while (e.MoveNext())
        {
            e.Current.OnTransitionUpdate(ratio);
        }
    }

    static void NotifyTransitionEnd(Scene scene)
    {
        var e = new Listener.Enumerator<ITransitionListener>(scene.unityScene);
        while (e.MoveNext())
        {
            e.Current.OnTransitionEnd();
        }
    }


    /// <summary>
    /// Both switch states are single reused instances: the target is only a field on the shared
    /// object, so any later call overwrites it.
    /// </summary>
    protected StateMachine.State SwitchLevel(int level)
    {
        _switchLevelState._nextLevel = level;
        return _switchLevelState;
    }

    protected StateMachine.State SwitchMenu(Scene scene)
    {
        _switchMenuState._menu = scene;
        return _switchMenuState;
    }

    /// <summary>
    /// Sets the singleton and initialises input, save and resolution managers before other code
    /// uses them. The player arrays and both switch states are created here because Start
    /// immediately asks SwitchMenu for the press-start state.
    /// </summary>
    void Awake()
    {
        _instance = this;

        SteamManager.Awake();

        // Efface les PlayerPrefs si la ligne de command indique +clear_prefs.
        // Efface les succès Steam si la ligne de command indique +clear_ach.
        string[] args = System.Environment.GetCommandLineArgs();
        // Both flags may be passed and are handled independently; prefs are deleted before
        // SaveManager is initialised below.
        foreach (string a in args)
        {
            if (a == "+clear_ach")
            {
                SteamManager.ClearAchievements();
            }
            if (a == "+clear_prefs")
            {
                PlayerPrefs.DeleteAll();
            }
        }

        InputManager.instance._Init();
        SaveManager._Initialize();
        ResolutionManager.Initialize();

        // Création des joueurs
        _players = new Player[maxNbPlayer];
        _mustSpawnPlayers = new bool[maxNbPlayer];

        _stateMachine = new StateMachine();
        _switchMenuState = new SwitchMenuState(this);
        _switchLevelState = new SwitchLevelState(this);

        playMode = PlayMode.NONE;
        initialController = -1;
        _isInLevel = false;
        // -1 keeps every world timer in Update idle until a coop level is entered.
        _currentIndex = -1;
        hasCheat = false;
    }

    void OnEnable()
    {
        SteamManager.OnEnable();
    }

    void Start()
    {
        // Clears all scene references so the first menu switch has nothing to unload, then enters
        // the press-start menu through the state machine.
        _currentScene = null;
        _previousScene = null;
        _preloadedScene = null;
        _currentSceneKicked = false;

        // Verrouille le curseur a la fenetre
        InputModule.instance.LockCursor();

        _stateMachine.SetState(SwitchMenu(_pressStartScene));
    }

    void Update()
    {
        SteamManager.Update();
        SaveManager.Update();

        // Queued spawns run before the state machine step, so a spawn requested during a step is
        // placed on the following Update.
        for (int i = 0; i < GameManager.maxNbPlayer; i++)
        {
            if (_mustSpawnPlayers[i])
            {
                SpawnPlayerImpl(i);
                _mustSpawnPlayers[i] = false;
            }
        }

        // World timers advance only while no switch state is active and time is not locked, so
        // fades, slides and menus are not counted. The ranges do not overlap, so at most one timer
        // moves per frame, and index -1 matches none.
        if (_stateMachine.GetState() == null && !TimeManager.instance.locked)
        {
            if (_currentIndex >= GameManager.firstSwampLevel && _currentIndex <= GameManager.lastSwampLevel)
                IncTime(ref _swampTime);
            if (_currentIndex >= GameManager.firstCastleLevel && _currentIndex <= GameManager.lastCastleLevel)
                IncTime(ref _castleTime);
            if (_currentIndex >= GameManager.firstPyramidLevel && _currentIndex <= GameManager.lastPyramidLevel)
                IncTime(ref _pyramidTime);
            if (_currentIndex >= GameManager.firstIceLevel && _currentIndex <= GameManager.lastIceLevel)
                IncTime(ref _iceTime);
            if (_currentIndex >= GameManager.firstForestLevel && _currentIndex <= GameManager.lastForestLevel)
                IncTime(ref _forestTime);
            if (_currentIndex >= GameManager.firstBossLevel && _currentIndex <= GameManager.lastBossLevel)
                IncTime(ref _bossTime);
        }

        _stateMachine.Step();
    }

    void OnDestroy()
    {
        SteamManager.OnDestroy();
        ResolutionManager.OnDestroy();
        SaveManager._Deinitialize();
    }

    /// <summary>
    /// Returns the lowest-slot player flagged as master, or null. In coop the master's nbLife is
    /// the shared life pool that SpawnPlayer and GrantLife read and change.
    /// </summary>
    public Player GetMasterPlayer()
    {
        for (int i = 0; i < maxNbPlayer; i++)
        {
            if (_players[i] != null && _players[i].isMaster)
            {
                return _players[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Takes the first free slot, so after slot 1 is freed the next player gets id 1 even if slot 3
    /// is also free. Returns null when all four slots are taken. The player becomes master only if
    /// no master exists, and listeners are told after the slot is filled.
    /// </summary>
    public Player CreatePlayer(int controller, int character = 0)
    {
        // Trouve la premiere place dispo
        int id = -1;
        for (int i = 0; i < _players.Length; i++)
        {
            if (_players[i] == null)
            {
                id = i;
                break;
            }
        }

        // Pas de place dispo : on abandonne
        if (id < 0)
        {
            return null;
        }

        // Creation du joeur
        _players[id] = new Player(id, controller);
        _players[id].character = character;

        // Objet principale si pas d'objet principal actuel
        if (GetMasterPlayer() == null)
        {
            _players[id].SetMaster(true);
        }

        NotifyPlayerAdded(id);

        return _players[id];
    }

    /// <summary>
    /// Listeners are notified before the slot is cleared, so they can still read the player. If the
    /// removed player was master, mastership passes to the lowest remaining slot; with no players
    /// left nobody is master. id must name an occupied slot.
    /// </summary>
    public void DestroyPlayer(int id)
    {
        NotifyPlayerRemoved(id);
        if (_players[id].avatarGameObject != null)
            Destroy(_players[id].avatarGameObject);

        _players[id] = null;

        if (GetMasterPlayer() == null)
        {
            for (int i = 0; i < maxNbPlayer; i++)
            {
                if (_players[i] != null)
                {
                    _players[i].SetMaster(true);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Empties every slot with one removal notice each; no master is reassigned since no player
    /// remains.
    /// </summary>
    public void DestroyAllPlayers()
    {
        for (int i = 0; i < _players.Length; i++)
        {
            if (_players[i] != null)
            {
                NotifyPlayerRemoved(i);
                if (_players[i].avatarGameObject != null)
                    Destroy(_players[i].avatarGameObject);
                _players[i] = null;
            }
        }
    }

    /// <summary>
    /// Resets each existing player without freeing any slot.
    /// </summary>
    public void ResetAllPlayers()
    {
        for (int i = 0; i < _players.Length; i++)
        {
            if (_players[i] != null)
            {
                _players[i].Reset();
            }
        }
    }

    /// <summary>
    /// Accepts any id: values outside 0..3 return false instead of indexing the array.
    /// </summary>
    public bool HasPlayer(int id)
    {
        if (id < 0 || id >= 4)
            return false;

        return _players[id] != null;
    }

    public Player GetPlayer(int id)
    {
        return _players[id];
    }

    /// <summary>
    /// Handles a death or a plain respawn request. A death with deathAllowed is counted and then
    /// costs a life: in COOP from the master's shared pool, in DEATH_MATCH from the player's own
    /// lives, and in other modes nothing. With no life left the player is marked dead and no spawn
    /// is queued. Example: in coop with the master at 2 lives, player 1 dies, the pool drops to 1
    /// and player 1 respawns on the next Update.
    /// </summary>
    public void SpawnPlayer(int id, bool death, bool appearing)
    {
        if (death && deathAllowed)
        {
            nbDeath++;

            // Ajoute le respawn directement au pool de vie du groupe
            if (playMode == PlayMode.COOP)
            {
                Player master = GetMasterPlayer();

                // S'il n'y a plus assez de vie, on effectue une autre demande de resurrection
                if (master.nbLife == 0)
                {
                    _players[id].isDead = true;
                    // Only living players prevent game over; free slots are skipped.
                    bool allDead = true;
                    for (int p = 0; p < GameManager.maxNbPlayer; p++)
                    {
                        if (_players[p] != null && !_players[p].isDead)
                        {
                            allDead = false;
                            break;
                        }
                    }
                    if (allDead)
                    {
                        GoToGameOver();
                    }
                    return;
                }
                else
                {
                    master.nbLife--;
                }
            }
            else if (playMode == PlayMode.DEATH_MATCH)
            {
                if (_players[id].nbLife == 0)
                {
                    _players[id].isDead = true;
                    return;
                }
                else
                {
                    _players[id].nbLife--;
                }
            }
        }

        // Only queued here; SpawnPlayerImpl moves the avatar on the next Update, so the level's
        // spawn points need to be loaded by then.
        _mustSpawnPlayers[id] = true;
        if (appearing)
            _players[id].SetAppearing();
    }

    /// <summary>
    /// Queues a non-death respawn with the appearing effect for each living player; dead players
    /// stay down until revived.
    /// </summary>
    public void SpawnAllPlayers()
    {
        for (int i = 0; i < _players.Length; i++)
        {
            if (_players[i] != null && !_players[i].isDead)
            {
                SpawnPlayer(i, false, true);
            }
        }
    }
    private void SpawnPlayerImpl(int id)
    {
        // Spawn point is (id + _spawnSeed) % 4 mapped to Spawn1..Spawn4; with seed 2, player 3
        // gets (3 + 2) % 4 = 1, which is Spawn2. For one seed, distinct ids always land on
        // distinct points.
        int spawn = (id + _spawnSeed) % maxNbPlayer;
        GameObject spawnGo = null;
        switch (spawn)
        {
            case 0:
                spawnGo = Register.FindInActive("Spawn1");
                break;
            case 1:
                spawnGo = Register.FindInActive("Spawn2");
                break;
            case 2:
                spawnGo = Register.FindInActive("Spawn3");
                break;
            case 3:
                spawnGo = Register.FindInActive("Spawn4");
                break;
        }


        // The avatar is deactivated while it is reparented and moved, then reactivated at the
        // spawn point. Parenting it under the spawn's root transform ties it to the level
        // hierarchy, which UnspawnAllPlayers undoes before that scene unloads.
        _players[id].avatarGameObject.SetActive(false);

        _players[id].avatarGameObject.transform.parent = spawnGo.transform.root;
        _players[id].avatarGameObject.transform.position = spawnGo.transform.position;
        _players[id].avatarGameObject.transform.rotation = spawnGo.transform.rotation;

        _players[id].avatarGameObject.SetActive(true);
    }
    /// <summary>
    /// Creates an avatar only for players without one, keeps it across scene loads and links its
    /// Avatar component back to the player. For every existing player it then sets the flower count
    /// for the super power from the avatar's value for the play mode, using the tutorial value when
    /// tuto is set in coop. Called only from the fade path of the level switch.
    /// </summary>
    private void InstantiateAllAvatars(bool tuto)
    {
        for (int i = 0; i < _players.Length; i++)
        {
            if (_players[i] != null)
            {
                if (_players[i].avatarGameObject == null)
                {
                    _players[i].avatarGameObject = Instantiate(avatarPrefabs[_players[i].character - 1]);
                    DontDestroyOnLoad(_players[i].avatarGameObject);
                    _players[i].avatarComponent = _players[i].avatarGameObject.GetComponent<Avatar>();
                    _players[i].avatarComponent.player = _players[i];
                }

                if (playMode == PlayMode.COOP)
                {
                    if(tuto)
                        _players[i].SetNbFlowerForSuperPower(_players[i].avatarComponent.nbFlowerForPowerTuto);
                    else
                        _players[i].SetNbFlowerForSuperPower(_players[i].avatarComponent.nbFlowerForPowerCoop);
                }
                else if (playMode == PlayMode.TIME_ATTACK)
                {
                    _players[i].SetNbFlowerForSuperPower(_players[i].avatarComponent.nbFlowerForPowerTimeMatch);
                }
                else
                {
                    _players[i].SetNbFlowerForSuperPower(_players[i].avatarComponent.nbFlowerForPowerDeathMatch);
                }
            }
        }
    }
    /// <summary>
    /// Drops the avatar objects but keeps the players, so the next faded level switch instantiates
    /// fresh avatars.
    /// </summary>
    private void DestroyAllAvatars()
    {
        for (int i = 0; i < _players.Length; i++)
        {
            if (_players[i] != null)
            {
                if (_players[i].avatarGameObject == null)
                    continue;
                _players[i].avatarComponent = null;
                Destroy(_players[i].avatarGameObject);
                _players[i].avatarGameObject = null;
            }
        }
    }

    /// <summary>
    /// Detaches each avatar from the level hierarchy and marks it DontDestroyOnLoad again, so
    /// unloading the level that held it does not destroy it. Avatars stay inactive until
    /// SpawnPlayerImpl reactivates them.
    /// </summary>
    public void UnspawnAllPlayers()
    {
        for (int i = 0; i < _players.Length; i++)
        {
            if (null != _players[i] && null != _players[i].avatarGameObject)
            {
                _players[i].avatarGameObject.SetActive(false);

                _players[i].avatarGameObject.transform.parent = null;

                DontDestroyOnLoad(_players[i].avatarGameObject);
            }
        }
    }

    public int GetControllerForPlayer(int id)
    {
        return _players[id].controller;
    }

    /// <summary>
    /// Returns the lowest slot id using that controller, or -1 when none does.
    /// </summary>
    public int GetPlayerUsingController(int controller)
    {
        for (int i = 0; i < _players.Length; i++)
        {
            if (_players[i] != null && _players[i].controller == controller)
            {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns the first player in slot order with that character number, or null.
    /// </summary>
    public Player GetPlayerUsingCharacter(int character)
    {
        for (int i = 0; i < _players.Length; i++)
        {
            if (_players[i] != null && _players[i].character == character)
            {
                return _players[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Counts occupied slots, dead players included.
    /// </summary>
    public int GetNbPlayer()
    {
        int n = 0;
        for (int i = 0; i < _players.Length; i++)
        {
            if (_players[i] != null)
            {
                n++;
            }
        }
        return n;
    }

    /// <summary>
    /// Returns a fresh enumerator positioned before slot 0; being a struct, each copy advances on
    /// its own.
    /// </summary>
    public PlayerEnumerator GetPlayers()
    {
        return new PlayerEnumerator();
    }

    /// <summary>
    /// Spends lives on dead players first, one each in slot order, respawning them with no death
    /// cost and no appear effect; whatever is left goes to the master's pool, capped at maxLife.
    /// Example: nb 3 with one dead player revives that player and adds 2; with the pool at 998 it
    /// stops at 999. Returns early when the lives run out during revival.
    /// </summary>
    public void GrantLife(int nb)
    {
        var e = GetPlayers();
        while (e.MoveNext())
        {
            var p = e.Current;
            if (p.isDead)
            {
                p.Resurect();
                SpawnPlayer(p.id, false, false);
                nb--;
                if (nb == 0)
                    return;
            }
        }

        Player master = GetMasterPlayer();
        master.nbLife = System.Math.Min(master.nbLife + nb, GameManager.maxLife);
    }

    /// <summary>
    /// Clears the dead state only; unlike GrantLife it queues no spawn and costs no life.
    /// </summary>
    public void ResurectDeadPlayers()
    {
        var e = GetPlayers();
        while (e.MoveNext())
        {
            var p = e.Current;
            if (p.isDead)
            {
                p.Resurect();
            }
        }
    }

    public void GoToFirstLevel()
    {
        // Reset des timers
        _swampTime = -1;
        _castleTime = -1;
        _pyramidTime = -1;
        _iceTime = -1;
        _forestTime = -1;
        _bossTime = -1;

        // The timers above are set to -1 rather than 0 so that IncTime restarts each one from 0 on
        // its first counted frame.
        GoToLevel(firstLevel);
    }

    public void GoToLevel(int level)
    {
        _stateMachine.SetState(SwitchLevel(level));
    }

    public string GetCharacterName(int character)
    {
        // Character numbers are 1-based, so character 1 reads the first name.
        return _characterNames[character - 1];
    }

    /// <summary>
    /// Starts loading the game scene and the first level early and records the level in
    /// _preloadedScene, so the level switch reuses that load instead of discarding it. Reads
    /// levels, so playMode has to be set first.
    /// </summary>
    public void PreloadFirstLevel()
    {
        _gameScene.Preload();
        _preloadedScene = levels[firstLevel].scene;
        _preloadedScene.Preload();
    }

    /// <summary>
    /// Preloads what GoToNextLevel will load: the following entry, or from the last index the entry
    /// two back. With the 67 coop entries, index 66 preloads index 64.
    /// </summary>
    private void PreloadNextLevel()
    {
        if (_currentIndex == levels.Length - 1)
        {
            _preloadedScene = levels[_currentIndex - 2].scene;
            _preloadedScene.Preload();
        }
        else
        {
            _preloadedScene = levels[_currentIndex + 1].scene;
            _preloadedScene.Preload();
        }
    }

    /// <summary>
    /// Mirrors PreloadNextLevel so the preloaded scene matches the target. Outside coop
    /// _currentIndex is -1, which leads to index 0 of the current table.
    /// </summary>
    public void GoToNextLevel()
    {
        if (_currentIndex == levels.Length - 1)
        {
            _stateMachine.SetState(SwitchLevel(_currentIndex - 2));
        }
        else
        {
            _stateMachine.SetState(SwitchLevel(_currentIndex + 1));
        }
    }

    /// <summary>
    /// Moves firstLevel back to the start of the world containing _currentIndex so a retry resumes
    /// there: index 45 is in the ice range and sets 41, and a Map entry counts with the world
    /// before it (18 gives 8). Below 8, including -1, firstLevel stays unchanged.
    /// </summary>
    public void GoToGameOver()
    {
        if (_currentIndex >= firstBossLevel)
            firstLevel = firstBossLevel;
        else if (_currentIndex >= firstForestLevel)
            firstLevel = firstForestLevel;
        else if (_currentIndex >= firstIceLevel)
            firstLevel = firstIceLevel;
        else if (_currentIndex >= firstPyramidLevel)
            firstLevel = firstPyramidLevel;
        else if (_currentIndex >= firstCastleLevel)
            firstLevel = firstCastleLevel;
        else if (_currentIndex >= firstSwampLevel)
            firstLevel = firstSwampLevel;

        _stateMachine.SetState(SwitchMenu(_gameOverScene));
    }

    /// <summary>
    /// Each of these menu methods only schedules SwitchMenuState for its scene; the actual change
    /// happens over the following steps.
    /// </summary>
    public void GoToVersusEnd()
    {
        _stateMachine.SetState(SwitchMenu(_versusEndScene));
    }

    public void GoToEnding()
    {
        _stateMachine.SetState(SwitchMenu(_ending));
    }

    public void GoToTitle()
    {
        _stateMachine.SetState(SwitchMenu(_titleScene));
    }

    public void GoToIntro()
    {
        _stateMachine.SetState(SwitchMenu(_intro));
    }

    public void GoToTimeDisplay()
    {
        _stateMachine.SetState(SwitchMenu(_timeDisplayScene));
    }

    public void GoToCredits(bool returnToMenu)
    {
        // Sets the static Credits flag to the opposite of returnToMenu before the credits scene
        // loads.
        Credits.moveToEndGame = !returnToMenu;
        _stateMachine.SetState(SwitchMenu(_credits));
    }

    /// <summary>
    /// Coroutine state that replaces the current level by levels[_nextLevel], either behind the
    /// fader or by sliding both level roots. Each yield return this hands control back until the
    /// state machine's next Step. The game scene stays loaded across level switches, and
    /// _previousScene and _preloadedScene are cleared along the way.
    /// </summary>
    class SwitchLevelState : StateMachine.CoroutineState
    {
        GameManager self;
        public int _nextLevel;

        public SwitchLevelState(GameManager s)
        {
            self = s;
        }
        public override System.Collections.IEnumerator Coroutine()
        {
            // _nextLevel indexes the table of the current playMode; only coop records it as
            // _currentIndex.
            self._isInLevel = true;

            if (self.playMode == PlayMode.COOP)
                self._currentIndex = _nextLevel;
            else
                self._currentIndex = -1;

            if (self.playMode == PlayMode.COOP)
            {
                // Only the camera's x position depends on the mode; y and z are kept.
                self.camera.transform.localPosition = new Vector3(2.35f, self.camera.transform.localPosition.y, self.camera.transform.localPosition.z);
            }
            else
            {
                self.camera.transform.localPosition = new Vector3(2.45f, self.camera.transform.localPosition.y, self.camera.transform.localPosition.z);
            }

            SpriteOrder.Reset();

            // Position de spawn
            if (self.playMode == PlayMode.COOP)
            {
                // Coop keeps seed 0 so each slot reuses its own spawn point; versus modes draw a
                // seed with Rand.Int between 0 and maxNbPlayer - 1.
                self._spawnSeed = 0;
            }
            else
            {
                self._spawnSeed = Rand.Int(0, GameManager.maxNbPlayer - 1);
            }

            // Enregistre la transition
            Transition transition = self.levels[_nextLevel].transition;

            // Récupère la racine de la scène en cours et l'arrête éventuellement
            IRoot previousRoot = self.GetRoot();

            // Halts the outgoing root only if it was kicked, so a root that never reached Kick is
            // not halted.
            if (previousRoot != null && self._currentSceneKicked)
            {
                previousRoot.Halt();
                self._currentSceneKicked = false;
            }

            // Si la scène suivante a été préchargée, on la décharge et on la recharge pour la "réinitialiser"
            if (self._preloadedScene != null && self._preloadedScene != self.levels[_nextLevel].scene)
            {
                // A preload aimed at another scene is finished first, its Root deactivated and the
                // scene unloaded, leaving only the wanted level to preload.
                while (!self._preloadedScene.Load())
                {
                    yield return this;
                }

                GameObject preloadedRoot = Register.Find(self._preloadedScene.unityScene, "Root");
                if (preloadedRoot != null)
                {
                    preloadedRoot.SetActive(false);
                }

                self._preloadedScene.Unload();
                self._preloadedScene = null;
            }

            // Preload de la scene suivante
            self._gameScene.Preload();
            // Skipped when the target is already preloaded, so that load is reused.
            if (self._preloadedScene != self.levels[_nextLevel].scene)
            {
                self._preloadedScene = self.levels[_nextLevel].scene;
                self._preloadedScene.Preload();
            }

            // Change la scene en fonction de la transition
            if (transition == Transition.FADE)
            {
                Fader.instance.Show();

                // Nothing is unloaded until the fader reports it is fully shown.
                while (Fader.instance.state != UIState.SHOWN)
                {
                    yield return this;
                }

                // Avatars are detached before the scenes holding them unload.
                self.UnspawnAllPlayers();

                if (previousRoot != null)
                {
                    previousRoot.gameObject.SetActive(false);
                }

                if (self._currentScene != null)
                {
                    self._currentScene.Unload();
                    self._currentScene = null;
                }

                if (self._previousScene != null)
                {
                    self._previousScene.Unload();
                    self._previousScene = null;
                }

                yield return this;

                while (!self._gameScene.Load())
                {
                    yield return this;
                }

                // tuto is true for indices 0..6; InstantiateAllAvatars reads it only in coop, so
                // the versus indices 0..4 passing the same test have no effect.
                self.InstantiateAllAvatars(_nextLevel <= GameManager.lastTutoLevel);

                self._preloadedScene = null;

                // Recupere la racine de la scene a venir et kick la scene actuelle
                self._currentScene = self.levels[_nextLevel].scene;
                while (!self._currentScene.Load())
                {
                    yield return this;
                }

                // The level becomes the active scene before its root is looked up and pre-kicked.
                self._currentScene.MakeActive();

                IRoot nextRoot = self.GetRoot();

                nextRoot.PreKick();

                Resources.UnloadUnusedAssets();

                // Start and end are sent together because the fade has no progress to report.
                NotifyTransitionStart(self.levels[_nextLevel].scene);
                NotifyTransitionEnd(self.levels[_nextLevel].scene);

                Fader.instance.Hide();
                while (Fader.instance.state != UIState.HIDDEN)
                {
                    yield return this;
                }

                // Kick runs only after the fader is hidden; setting the flag lets the next switch
                // halt this root.
                nextRoot.Kick();
                self._currentSceneKicked = true;

                // Only coop preloads the following entry at the end of a switch.
                if (self.playMode == PlayMode.COOP)
                    self.PreloadNextLevel();
            }

            else
            {
                while (!self._gameScene.Load())
                {
                    yield return this;
                }


                // The outgoing level stays loaded as _previousScene during the slide, so any older
                // previous scene is unloaded first and at most one old level remains.
                if (self._previousScene != null)
                {
                    self._previousScene.Unload();
                    self._previousScene = null;
                }
                self._previousScene = self._currentScene;

                self._preloadedScene = null;

                // recupere la racine de la scene actuelle, a venir, kick les deux
                self._currentScene = self.levels[_nextLevel].scene;
                while (!self._currentScene.Load())
                {
                    yield return this;
                }

                self._currentScene.MakeActive();

                IRoot nextRoot = self.GetRoot();

                nextRoot.PreKick();

                // Offsets for the slide: with origin (0, 0), levelSize (35, 22) and RIGHT, the new
                // root starts at (35, 0) and the old one ends at (-35, 0); UP uses (0, 22) and (0,
                // -22).
                Vector2 origin = previousRoot.transform.position;
                Vector2 nextLevelStart = origin;
                Vector2 currentLevelEnd = origin;
                switch (transition)
                {
                    case Transition.RIGHT:
                        nextLevelStart.x += self.levelSize.x;
                        currentLevelEnd.x -= self.levelSize.x;
                        break;
                    case Transition.LEFT:
                        nextLevelStart.x -= self.levelSize.x;
                        currentLevelEnd.x += self.levelSize.x;
                        break;
                    case Transition.UP:
                        nextLevelStart.y += self.levelSize.y;
                        currentLevelEnd.y -= self.levelSize.y;
                        break;
                    case Transition.DOWN:
                        nextLevelStart.y -= self.levelSize.y;
                        currentLevelEnd.y += self.levelSize.y;
                        break;
                }

                // Place la racine de la scène suivante en hors champ
                nextRoot.transform.position = nextLevelStart;

                NotifyTransitionStart(self._currentScene);

                float ratio = 0;
                while (true)
                {
                    yield return this;

                    // While the game is paused the loop keeps yielding without advancing ratio,
                    // which freezes the slide.
                    if(TimeManager.instance.paused)
                    {
                        continue;
                    }

                    // Uses unscaled time so time scale does not change the slide speed; with
                    // levelSlideTime 2 at 60 fps each step adds about 0.0083, roughly 120 steps.
                    // Min holds ratio at exactly 1 at the end, which ends the loop.
                    ratio = Mathf.Min(ratio + 1 / self.levelSlideTime * Time.unscaledDeltaTime, 1);

                    // Place les deux racines à leur position actuelle
                    Vector2 currentLevelPos = Vector2.Lerp(origin, currentLevelEnd, ratio);
                    previousRoot.transform.position = currentLevelPos;

                    Vector2 nextLevelPos = Vector2.Lerp(nextLevelStart, origin, ratio);
                    nextRoot.transform.position = nextLevelPos;

                    NotifyTransitionUpdate(self._currentScene, ratio);

                    // Termine ?
                    if (Mathf.Approximately(ratio, 1.0f))
                        break;
                }

                NotifyTransitionEnd(self._currentScene);

                // Snaps the new root onto the origin, where the old root started.
                nextRoot.transform.position = origin;

                // Avatars are detached only after the slide, so during it they move with the
                // hierarchy they were parented to.
                self.UnspawnAllPlayers();

                // Desactive la racine de l'ancienne scene
                if (previousRoot != null)
                {
                    previousRoot.gameObject.SetActive(false);
                }

                // The old level is unloaded only now, after the slide has moved it out of view.
                self._previousScene.Unload();
                self._previousScene = null;

                // On attend le prochain Update pour unload les objets devenus inutiles
                yield return this;

                Resources.UnloadUnusedAssets();

                // Kick waits for the extra step and the asset release; the flag then marks this
                // root for the next Halt.
                nextRoot.Kick();

                self._currentSceneKicked = true;

                if (self.playMode == PlayMode.COOP)
                    self.PreloadNextLevel();
            }
            yield break;
        }
    }

    /// <summary>
    /// Coroutine state that replaces whatever is shown by the _menu scene behind the fader; unlike
    /// the level switch it also unloads the game scene and destroys every avatar. The fader is
    /// asked to show at once, and cleanup of pending loads runs while it fades in.
    /// </summary>
    class SwitchMenuState : StateMachine.CoroutineState
    {
        GameManager self;
        public Scene _menu;

        public SwitchMenuState(GameManager s)
        {
            self = s;
        }

        public override System.Collections.IEnumerator Coroutine()
        {
            // Index -1 stops every world timer and marks that no coop level is being played.
            self._isInLevel = false;
            self._currentIndex = -1;

            Fader.instance.Show();

            IRoot previousRoot = self.GetRoot();

            if (previousRoot != null && self._currentSceneKicked)
            {
                previousRoot.Halt();
                self._currentSceneKicked = false;
            }

            // Si la GameScene est en cours de chargement, on termine son chargement puis on la decharge
            if (self._gameScene.isLoading)
            {
                // A game scene still loading from a preload is finished and then unloaded so it
                // does not stay behind the menu.
                while (!self._gameScene.Load())
                {
                    yield return this;
                }

                GameObject preloadedRoot = Register.Find(self._gameScene.unityScene, "Root");
                if (preloadedRoot != null)
                {
                    preloadedRoot.SetActive(false);
                }

                self._gameScene.Unload();
            }

            // Si la scène suivante à été pré-charger, on la decharge puis on la recharge pour la "reinitilaliser"
            if (self._preloadedScene != null && self._preloadedScene != _menu)
            {
                while (!self._preloadedScene.Load())
                {
                    yield return this;
                }

                GameObject preloadedRoot = Register.Find(self._preloadedScene.unityScene, "Root");
                if (preloadedRoot != null)
                {
                    preloadedRoot.SetActive(false);
                }

                self._preloadedScene.Unload();
                self._preloadedScene = null;
            }

            // Preload de la scene suivante
            if (self._preloadedScene != _menu)
            {
                // The menu becomes the preloaded scene, so its load starts while the fader
                // finishes showing.
                self._preloadedScene = _menu;
                _menu.Preload();
            }

            while (Fader.instance.state != UIState.SHOWN)
            {
                yield return this;
            }

            // Locking time stops the world timers in Update, and the pause and cinematic flags are
            // cleared for the menu.
            TimeManager.instance.locked = true;
            TimeManager.instance.paused = false;
            TimeManager.instance.cinematic = false;

            if (self._currentScene != null)
            {
                self._currentScene.Unload();
                self._currentScene = null;
            }

            if (self._previousScene != null)
            {
                self._previousScene.Unload();
                self._previousScene = null;
            }

            // On détruit les avatars dans les scenes
            self.DestroyAllAvatars();

            // Destroy takes effect at the end of the frame, so this step lets the avatars go
            // before the game scene is unloaded.
            yield return this;

            self._gameScene.Unload();
            self._preloadedScene = null;

            // Recupere la racine de la scene a venir et kick la scene actuelle
            self._currentScene = _menu;
            while (!self._currentScene.Load())
            {
                yield return this;
            }

            self._currentScene.MakeActive();

            // Assets are released once the menu is active and the old scenes are gone.
            Resources.UnloadUnusedAssets();

            IRoot nextRoot = self.GetRoot();

            // A menu scene may have no Root; then PreKick and Kick are skipped and
            // _currentSceneKicked stays false.
            if (nextRoot != null)
            {
                nextRoot.PreKick();
            }

            Fader.instance.Hide();
            while (Fader.instance.state != UIState.HIDDEN)
            {
                yield return this;
            }

            if (nextRoot != null)
            {
                nextRoot.Kick();
                self._currentSceneKicked = true;
            }

            yield break;
        }
    }

    /// <summary>
    /// Created once in Awake and reused by SwitchLevel and SwitchMenu, which only change their
    /// target field.
    /// </summary>
    SwitchLevelState _switchLevelState;
    SwitchMenuState _switchMenuState;
}
