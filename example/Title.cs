using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// A scene's button that its menu animates (MainMenu's buttons): the scene's own component, not named in the source.
public class TitleButton : Button, IMenuElement
{
    public string shown = "";
    public void Normal() { shown = "Normal"; }
    public void Appear() { shown = "Appear"; }
    public void Disappear() { shown = "Disappear"; }
}

// The "Title" scene as the menus look it up: a root MultiMenu, sibling sub menus, "Header" and "Helper";
// buttons wired to the menus' callbacks as the scene's inspector does. Built when GameManager loads it.
public class Title
{
    public MultiMenu root;
    public MenuHeader header;
    public MenuHelper helper;
    public MainMenu main;
    public CharaSelect chara;
    public AnimatedSubMenu versus, parameters, audio, display, extra;

    public static GameObject Node(string name, GameObject parent, bool rect = false)
    {
        GameObject go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent.transform, false);
        return go;
    }

    // A serialized private field, as the scene sets it.
    public static void Set(object o, string field, object value)
    {
        o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
    }

    public static Button Button(GameObject parent, string name, Action onClick = null)
    {
        Button b = Node(name, parent).AddComponent<TitleButton>();
        if (onClick != null)
            b.onClick.AddListener(() => onClick());
        return b;
    }

    T Menu<T>(GameObject parent, string name) where T : SubMenu
    {
        GameObject go = Node(name, parent, true);
        go.SetActive(false);
        T menu = go.AddComponent<T>();
        menu.menuName = name;
        if (menu is AnimatedSubMenu a)
            a.showTime = a.hideTime = 0.1f;
        return menu;
    }

    Selector Selector(GameObject parent, string name)
    {
        GameObject go = Node(name, parent);
        go.AddComponent<Button>();
        go.AddComponent<Animator>();
        Node("Value", go).AddComponent<TextMeshProUGUI>();
        GameObject title = Node("Title", go);
        title.AddComponent<TextMeshProUGUI>();
        title.AddComponent<TextTranslator>();
        return go.AddComponent<Selector>();
    }

    public static Title Build()
    {
        Title t = new Title();
        GameObject go = Node("Root", null, true);
        go.SetActive(false);
        go.AddComponent<Register>();
        t.root = go.AddComponent<MultiMenu>();

        t.header = Node("Header", go).AddComponent<MenuHeader>();

        GameObject helper = Node("Helper", go, true);
        foreach (string entry in new[] { "Validate", "Back", "StartGame", "WaitingPlayer", "Zoom" })
        {
            ControlDisplay display = Node(entry, helper, true).AddComponent<ControlDisplay>();
            display.text = Node("Text", display.gameObject).AddComponent<Text>();
            display.image = Node("Image", display.gameObject).AddComponent<Image>();
        }
        t.helper = helper.AddComponent<MenuHelper>();

        t.main = t.Menu<MainMenu>(go, "MainMenu");
        t.main.gameObject.AddComponent<Animator>();
        t.main.musics = ScriptableObject.CreateInstance<MenuMusics>();
        t.main.showTime = t.main.hideTime = 0.1f;
        t.main.first = Button(t.main.gameObject, "Story", t.main.OnStorySubmitted).gameObject;
        Button(t.main.gameObject, "Versus", t.main.OnVersusSubmitted);
        Button(t.main.gameObject, "Parameters", t.main.OnOptionsSubmitted);
        Button(t.main.gameObject, "HowToPlay", t.main.OnHowToPlaySubmitted);
        Button(t.main.gameObject, "Extra", t.main.OnExtraSubmitted);
        Button(t.main.gameObject, "Quit", t.main.OnExitSubmitted);
        t.root.firstMenu = t.main;

        t.chara = t.Menu<CharaSelect>(go, "CharaSelect");
        t.chara.musics = t.main.musics;
        t.chara.gameObject.AddComponent<AudioSource>();
        for (int i = 1; i <= 4; i++)
        {
            GameObject slot = Node("PlayerSelect" + i, t.chara.gameObject, true);
            slot.AddComponent<Animator>();
            Node("Name", slot).AddComponent<TextMeshProUGUI>();
            slot.AddComponent<PlayerSelect>();
        }

        t.versus = t.Menu<AnimatedSubMenu>(go, "VersusMenu");
        VersusMenu versus = t.versus.gameObject.AddComponent<VersusMenu>();
        foreach (string s in new[] { "PlayModeSelector", "ParameterSelector", "SuperPowerSelector", "EnemySelector" })
            t.Selector(t.versus.gameObject, s);
        t.versus.GetChildComponent<Selector>("PlayModeSelector").onValueChanged.AddListener(i => versus.OnPlayModeSelectorChanged());
        Button(t.versus.gameObject, "Start", versus.OnStartButtonClicked);

        t.parameters = t.Menu<AnimatedSubMenu>(go, "Parameters");
        t.audio = t.Menu<AudioMenu>(go, "Audio");
        t.display = t.Menu<DisplayMenu>(go, "Display");
        t.parameters.first = Button(t.parameters.gameObject, "AudioButton", () => t.root.EnterSubMenu(t.audio)).gameObject;
        Button(t.parameters.gameObject, "DisplayButton", () => t.root.EnterSubMenu(t.display));

        AudioMenu audio = (AudioMenu)t.audio;
        audio.mainMixer = UnityEngine.Object.FindObjectOfType<AudioManager>().mainMixer;
        foreach (string s in new[] { "Master", "SFX", "Music" })
        {
            GameObject slider = Node(s, t.audio.gameObject);
            slider.AddComponent<Button>();
            Node("Fill", slider).AddComponent<Image>();
            slider.AddComponent<MenuSlider>();
        }
        audio.GetChildComponent<MenuSlider>("Master").onValueChanged.AddListener(audio.OnMasterSliderChange);
        audio.GetChildComponent<MenuSlider>("SFX").onValueChanged.AddListener(audio.OnEffectsSliderChange);
        audio.GetChildComponent<MenuSlider>("SFX").onMoved.AddListener(audio.OnEffectsSliderMoved);
        audio.GetChildComponent<MenuSlider>("Music").onValueChanged.AddListener(audio.OnMusicSliderChange);

        foreach (string s in new[] { "ResolutionSelector", "FullScreenSelector", "VSyncSelector" })
            t.Selector(t.display.gameObject, s);
        Button(t.display.gameObject, "Apply", ((DisplayMenu)t.display).OnApplyButtonClicked);

        t.Menu<HowToPlayMenu>(go, "HowToPlay");

        t.extra = t.Menu<AnimatedSubMenu>(go, "Extra");
        GameObject gallery = Node("Gallery", t.extra.gameObject, true);
        gallery.AddComponent<Animator>();
        gallery.AddComponent<Canvas>();
        Node("Background", gallery).AddComponent<Image>();
        GameObject pages = Node("Pages", gallery, true);
        for (int i = 1; i <= 3; i++)
            Node("Page" + i, pages, true);
        Set(gallery.AddComponent<Gallery>(), "helper", t.helper);
        t.extra.first = gallery;

        go.SetActive(true);
        return t;
    }

    // The main scene (the example's), then PressStart and START on the keyboard: GameManager loads this title.
    public static Title Boot()
    {
        Engine.Reset();
        PlayerPrefs.DeleteAll();
        Title t = null;
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name == "Title")
                t = Build();
            else
                Scenes.Fill(scene.name);
        };
        MainScene.Build();
        Engine.Frames(100);
        Press(KeyCode.Return);
        Until(() => t != null && t.main.state == UIState.SHOWN);
        return t;
    }

    // A key pressed for one frame, then released for one.
    public static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Engine.Frame();
        Input.SetKey(key, false);
        Engine.Frame();
    }

    public static void Until(Func<bool> done, int frames = 1000)
    {
        for (int i = 0; i < frames && !done(); i++)
            Engine.Frame();
        if (!done())
            throw new TimeoutException("not reached in " + frames + " frames");
    }

    public static void Select(GameObject go)
    {
        EventSystem.current.SetSelectedGameObject(go);
    }

    public GameObject Find(string path)
    {
        return root.transform.Find(path).gameObject;
    }
}
