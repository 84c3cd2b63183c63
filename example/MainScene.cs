using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

// Plays Unity's part for the main scene: the objects that the game's code reaches (GameManager and the managers
// it finds through X.instance), created with the real classes, their fields set as the scene would, then woken.
public static class MainScene
{
    public static readonly string[] buildScenes = { "Main", "Game" };

    // Builds the main scene and wakes it; the first frame then starts the game.
    public static GameManager Build()
    {
        UnityEngine.SceneManagement.SceneManager.SetBuildScenes(buildScenes);

        var roots = new System.Collections.Generic.List<GameObject>();

        Camera camera = Root("Main Camera", roots).AddComponent<Camera>();

        Root("TimeManager", roots).AddComponent<TimeManager>();
        Root("TranslationManager", roots).AddComponent<TranslationManager>();
        var mixer = new AudioMixer("MasterVolume", "SoundVolume", "MusicVolume");
        Root("AudioManager", roots).AddComponent<AudioManager>().mainMixer = mixer;

        GameObject music = Root("MusicManager", roots);
        MusicManager musicManager = music.AddComponent<MusicManager>();
        musicManager.introSource1 = Child("Intro1", music).AddComponent<AudioSource>();
        musicManager.loopSource1 = Child("Loop1", music).AddComponent<AudioSource>();
        musicManager.introSource2 = Child("Intro2", music).AddComponent<AudioSource>();
        musicManager.loopSource2 = Child("Loop2", music).AddComponent<AudioSource>();
        musicManager.snapshot0 = new AudioMixerSnapshot(mixer, "Silence");
        musicManager.snapshot1 = new AudioMixerSnapshot(mixer, "Music1");
        musicManager.snapshot2 = new AudioMixerSnapshot(mixer, "Music2");

        Root("CanvasManager", roots).AddComponent<CanvasManager>().camera = camera;

        GameObject events = Root("EventSystem", roots);
        events.AddComponent<EventSystem>();
        events.AddComponent<InputModule>();

        GameObject fader = Root("Fader", roots);
        fader.AddComponent<CanvasGroup>();
        fader.AddComponent<Fader>();

        GameObject dialog = Root("ModalDialog", roots);
        dialog.AddComponent<ModalDialog>();
        GameObject dialogCanvas = Child("Canvas", dialog);
        Child("Text", dialogCanvas).AddComponent<TextMeshProUGUI>();
        Button yes = Child("Yes", dialogCanvas).AddComponent<Button>();
        Button no = Child("No", dialogCanvas).AddComponent<Button>();
        // Side by side: left and right go from one to the other
        yes.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnRight = no };
        no.navigation = new Navigation { mode = Navigation.Mode.Explicit, selectOnLeft = yes };

        GameObject menuSounds = Root("MenuSoundManager", roots);
        menuSounds.AddComponent<MenuSoundManager>();
        AddSound(menuSounds, "Validate");
        AddSound(menuSounds, "Move");
        AddSound(menuSounds, "Back");

        GameObject game = Root("GameManager", roots);
        GameManager manager = game.AddComponent<GameManager>();
        manager.camera = camera;
        manager.nbLifeCoop = 5;
        manager.avatarPrefabs = new[]
        {
            AvatarPrefab<Kuku>(1),
            AvatarPrefab<Cuicui>(2),
            AvatarPrefab<Reglisse>(3),
            AvatarPrefab<Jack>(4),
        };

        // The project's layer collision settings: characters meet the terrain, not each other nor what they step on
        int characters = LayerMask.NameToLayer("Character");
        Physics2D.IgnoreLayerCollision(characters, characters);
        Physics2D.IgnoreLayerCollision(characters, LayerMask.NameToLayer("Default"));
        Physics2D.IgnoreLayerCollision(characters, LayerMask.NameToLayer("Stepable"));

        // The project's script execution order: GameManager wakes first, so that its command-line options
        // (+clear_prefs) come before the other managers read the settings
        roots.Remove(game);
        roots.Insert(0, game);
        foreach (GameObject root in roots) root.SetActive(true);
        return manager;
    }

    // Scene objects are made inactive, filled, then woken together as a loaded scene is.
    public static GameObject Root(string name, System.Collections.Generic.List<GameObject> roots)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        roots.Add(go);
        return go;
    }

    public static GameObject Child(string name, GameObject parent)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    public static Sound AddSound(GameObject parent, string name)
    {
        GameObject go = Child(name, parent);
        Sound sound = go.AddComponent<Sound>();
        sound.sources = new[] { go.AddComponent<AudioSource>() };
        sound.clips = new[] { Resources.Load<AudioClip>("Sounds/" + name) };
        return sound;
    }

    // An avatar prefab as the avatar's code looks it up: physics box on "Character", pivot and sprite, the hit box
    // "Body" tagged "Player", sounds, the power zones. 1 Praline/Kuku, 2 Vanille/Cuicui, 3 Réglisse, 4 Anis/Jack.
    public static GameObject AvatarPrefab<T>(int character) where T : Avatar
    {
        var go = new GameObject(typeof(T).Name);
        Engine.Prefab(go);
        Box(go, "Character", false);
        go.AddComponent<Rigidbody2D>().gravityScale = 0f;
        go.AddComponent<Animator>();
        Child("Sprite", Child("Pivot", go)).AddComponent<SpriteRenderer>();
        GameObject body = Child("Body", go);
        Box(body, "Body", true);
        body.tag = "Player";
        foreach (string sound in new[] { "DeathSound", "AttackSound", "LadderSound", "FallSound", "PowerReadySound", "PowerUseSound" })
            AddSound(go, sound);
        GameObject zone = Child("PowerDamageZone", go);
        zone.AddComponent<BoxCollider2D>().size = new Vector2(3f, 3f);
        zone.GetComponent<BoxCollider2D>().isTrigger = true;
        PowerDamageZone damage = zone.AddComponent<PowerDamageZone>();
        damage.owner = go;
        damage.damageType = character == 1 ? AttackType.KUKU_POWER : character == 3 ? AttackType.TWINS_POWER : AttackType.JACK_POWER;
        zone.SetActive(false);
        GameObject flowers = Child("PowerFlowerZone", go);
        flowers.AddComponent<BoxCollider2D>().isTrigger = true;
        flowers.AddComponent<FlowerZone>();

        T avatar = go.AddComponent<T>();
        avatar.stickXAngleTolerance = avatar.stickYAngleTolerance = 30f;
        avatar.normalGroundVelocity = avatar.normalAirVelocity = 5f;
        avatar.normalGroundAcceleration = avatar.normalGroundDeceleration = 100f;
        avatar.normalAirAcceleration = avatar.normalAirDeceleration = 100f;
        avatar.gravity = 40f;
        avatar.maxFallVelocity = 15f;
        avatar.ladderVelocity = 5f;
        avatar.mercyTime = 1f;
        avatar.blinkPeriod = 0.1f;
        avatar.attackRange = 1f;
        avatar.attackWidth = 1f;
        avatar.attackTime = 0.1f;
        avatar.attackRecoveryTime = 0.2f;
        avatar.stunTime = 0.5f;
        avatar.deathDuration = 0.5f;
        avatar.mudGroundVelocity = 3f;
        avatar.mudGroundAcceleration = avatar.mudGroundDeceleration = 30f;
        avatar.iceGroundVelocity = 5f;
        avatar.iceGroundAcceleration = 10f;
        avatar.iceGroundDeceleration = 5f;
        avatar.powerUpRollTime = 1f;
        avatar.nbFlowerForPowerCoop = avatar.nbFlowerForPowerTimeMatch = avatar.nbFlowerForPowerDeathMatch = 10;
        avatar.nbFlowerForPowerTuto = 3;
        avatar.flowerLossCoop = avatar.flowerLossTimeMatch = avatar.flowerLossDeathMatch = 0.5f;
        return go;
    }

    // A 0.8 x 1.6 box, a character's size
    static void Box(GameObject go, string layer, bool trigger)
    {
        BoxCollider2D box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(0.8f, 1.6f);
        box.isTrigger = trigger;
        go.layer = LayerMask.NameToLayer(layer);
    }
}
