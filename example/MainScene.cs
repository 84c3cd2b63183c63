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
        SceneManager_SetBuild();

        var roots = new System.Collections.Generic.List<GameObject>();

        GameObject cameraObject = Root("Main Camera", roots);
        Camera camera = cameraObject.AddComponent<Camera>();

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
        Child("Yes", dialogCanvas).AddComponent<Button>();
        Child("No", dialogCanvas).AddComponent<Button>();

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
            AvatarPrefab<Kuku>("Praline"),
            AvatarPrefab<Cuicui>("Vanille"),
            AvatarPrefab<Reglisse>("Reglisse"),
            AvatarPrefab<Jack>("Anis"),
        };

        foreach (GameObject root in roots) root.SetActive(true);
        return manager;
    }

    static void SceneManager_SetBuild()
    {
        UnityEngine.SceneManagement.SceneManager.SetBuildScenes(buildScenes);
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

    // An avatar prefab as the avatar's code looks it up: body, collider, pivot and sprite, sounds, power zones.
    public static GameObject AvatarPrefab<T>(string name) where T : Avatar
    {
        var go = new GameObject(name);
        Engine.Prefab(go);
        go.tag = "Player";
        go.AddComponent<Rigidbody2D>().isKinematic = true;
        go.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.9f);
        go.AddComponent<Animator>();
        GameObject pivot = Child("Pivot", go);
        Child("Sprite", pivot).AddComponent<SpriteRenderer>();
        GameObject body = Child("Body", go);
        body.layer = LayerMask.NameToLayer("Body");
        body.AddComponent<BoxCollider2D>().isTrigger = true;
        foreach (string sound in new[] { "DeathSound", "AttackSound", "LadderSound", "FallSound", "PowerReadySound", "PowerUseSound" })
            AddSound(go, sound);
        GameObject damage = Child("PowerDamageZone", go);
        damage.AddComponent<CircleCollider2D>().isTrigger = true;
        damage.SetActive(false);
        if (typeof(T) == typeof(Jack))
        {
            GameObject flowers = Child("PowerFlowerZone", go);
            flowers.AddComponent<CircleCollider2D>().isTrigger = true;
            flowers.AddComponent<FlowerZone>();
            flowers.SetActive(false);
        }

        T avatar = go.AddComponent<T>();
        avatar.stickXAngleTolerance = 30f;
        avatar.stickYAngleTolerance = 30f;
        avatar.normalGroundVelocity = 6f;
        avatar.normalGroundAcceleration = 60f;
        avatar.normalGroundDeceleration = 60f;
        avatar.normalAirVelocity = 5f;
        avatar.normalAirAcceleration = 40f;
        avatar.normalAirDeceleration = 40f;
        avatar.mudGroundVelocity = 3f;
        avatar.mudGroundAcceleration = 30f;
        avatar.mudGroundDeceleration = 30f;
        avatar.iceGroundVelocity = 6f;
        avatar.iceGroundAcceleration = 10f;
        avatar.iceGroundDeceleration = 5f;
        avatar.gravity = 40f;
        avatar.maxFallVelocity = 15f;
        avatar.ladderVelocity = 4f;
        avatar.mercyTime = 2f;
        avatar.blinkPeriod = 0.1f;
        avatar.attackRange = 1f;
        avatar.attackHeight = 0.5f;
        avatar.attackWidth = 0.5f;
        avatar.attackTime = 0.2f;
        avatar.attackRecoveryTime = 0.1f;
        avatar.powerUpRollTime = 1f;
        avatar.stunTime = 1f;
        avatar.deathDuration = 1f;
        avatar.nbFlowerForPowerCoop = 10;
        avatar.nbFlowerForPowerTuto = 3;
        avatar.nbFlowerForPowerTimeMatch = 10;
        avatar.nbFlowerForPowerDeathMatch = 10;
        avatar.flowerLossCoop = 0.5f;
        avatar.flowerLossTimeMatch = 0.5f;
        avatar.flowerLossDeathMatch = 0.5f;
        return go;
    }
}
