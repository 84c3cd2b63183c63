/*
 * Builds the Title scene's menus under a "Root" object that carries Register and a MultiMenu, and
 * activates that root only after everything is wired. Build creates the header and helper, then
 * each sub menu inactive through Menu. It adds their controls through Control, which places each
 * one a unit below its previous sibling, and hooks buttons, selectors and sliders to the menus'
 * methods. The instance fields hold the created menus, so later steps and Build's lambdas can
 * reach them, for example the Parameters buttons, which enter Audio, Display and ControlSelect
 * through root.EnterSubMenu.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The "Title" scene as the menus look it up: a root MultiMenu, sibling sub menus, "Header" and "Helper";
// each menu's controls one above the other, wired to the menus' callbacks as the scene's inspector does.
// Built when GameManager loads it.
public class Title
{
    public MultiMenu root;
    public MenuHeader header;
    public MenuHelper helper;
    public MainMenu main;
    public CharaSelect chara;
    public AnimatedSubMenu versus, parameters, audio, display, extra, controlSelect, control;

    /// <summary>
    /// With rect set, the object is created with a RectTransform. A null parent leaves it at the
    /// scene root. SetParent with false keeps the local position instead of the world position.
    /// </summary>
    public static GameObject Node(string name, GameObject parent, bool rect = false)
    {
        GameObject go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        if (parent != null)
            go.transform.SetParent(parent.transform, false);
        return go;
    }

    // A menu's control, placed below the ones before it.
    static GameObject Control(string name, GameObject parent, bool rect = false)
    {
        GameObject go = Node(name, parent, rect);
        // childCount already counts this new object, so the first control lands at y = -1, the
        // second at -2, and so on down.
        go.transform.localPosition = new Vector3(0f, -parent.transform.childCount, 0f);
        return go;
    }

    // A serialized private field, as the scene sets it.
    public static void Set(object o, string field, object value)
    {
        // The field must be a non-public instance field found on the object's runtime type.
        // Otherwise GetField returns null and SetValue throws.
        o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
    }

    public static Button Button(GameObject parent, string name, Action onClick = null)
    {
        GameObject go = Control(name, parent);
        go.AddComponent<Animator>();
        Button b = go.AddComponent<MenuButton>();
        // The Action is wrapped in a lambda because the button's onClick event takes a
        // UnityAction.
        if (onClick != null)
            b.onClick.AddListener(() => onClick());
        return b;
    }

    // The event trigger of a main menu's button: its select and deselect call the main menu.
    void Trigger(Button button, Action onSelect)
    {
        EventTrigger trigger = button.gameObject.AddComponent<EventTrigger>();
        // Select runs the given callback, while Deselect always calls main.OnButtonDeselected, so
        // main must be set before this is called, as Build does before adding the main menu's
        // buttons.
        var select = new EventTrigger.Entry { eventID = EventTriggerType.Select };
        select.callback.AddListener(data => onSelect());
        var deselect = new EventTrigger.Entry { eventID = EventTriggerType.Deselect };
        deselect.callback.AddListener(data => main.OnButtonDeselected());
        trigger.triggers.Add(select);
        trigger.triggers.Add(deselect);
    }

    // A menus' "Helper": the controls to use, shown with their key or button
    public static MenuHelper Helper(GameObject parent)
    {
        GameObject helper = Node("Helper", parent, true);
        // Five entries, each a ControlDisplay with its own Text and Image children.
        foreach (string entry in new[] { "Validate", "Back", "StartGame", "WaitingPlayer", "Zoom" })
        {
            ControlDisplay display = Node(entry, helper, true).AddComponent<ControlDisplay>();
            display.text = Node("Text", display.gameObject).AddComponent<Text>();
            display.image = Node("Image", display.gameObject).AddComponent<Image>();
        }
        return helper.AddComponent<MenuHelper>();
    }

    T Menu<T>(GameObject parent, string name) where T : SubMenu
    {
        GameObject go = Node(name, parent, true);
        // Every menu starts inactive. AnimatedSubMenu ones get a show time and a hide time of 0.1.
        go.SetActive(false);
        T menu = go.AddComponent<T>();
        menu.menuName = name;
        if (menu is AnimatedSubMenu a)
            a.showTime = a.hideTime = 0.1f;
        return menu;
    }

    Selector Selector(GameObject parent, string name)
    {
        GameObject go = Control(name, parent);
        go.AddComponent<Button>();
        go.AddComponent<Animator>();
        Node("Value", go).AddComponent<TextMeshProUGUI>();
        GameObject title = Node("Title", go);
        title.AddComponent<TextMeshProUGUI>();
        title.AddComponent<TextTranslator>();
        // The Selector component is added last, after its Button, Animator, "Value" text and
        // translated "Title" text already exist.
        return go.AddComponent<Selector>();
    }

    public static Title Build()
    {
        Title t = new Title();
        // The root is made inactive before any component is added. In Unity, components on an
        // inactive object do not get Awake, so every Awake waits until SetActive(true) at the end,
        // when the whole tree is built.
        GameObject go = Node("Root", null, true);
        go.SetActive(false);
        go.AddComponent<Register>();
        t.root = go.AddComponent<MultiMenu>();

        t.header = Node("Header", go).AddComponent<MenuHeader>();

        t.helper = Helper(go);

        t.main = t.Menu<MainMenu>(go, "MainMenu");
        MainMenu main = t.main;
        main.gameObject.AddComponent<Animator>();
        main.musics = ScriptableObject.CreateInstance<MenuMusics>();
        main.showTime = main.hideTime = 0.1f;
        // Each entry holds the button's name, the callback for a click, and the callback for
        // selection, which goes through the button's event trigger.
        var buttons = new (string, Action, Action)[]
        {
            ("Story", main.OnStorySubmitted, main.OnStorySelected),
            ("Versus", main.OnVersusSubmitted, main.OnVersusSelected),
            ("Parameters", main.OnOptionsSubmitted, main.OnOptionsSelected),
            ("HowToPlay", main.OnHowToPlaySubmitted, main.OnHowToPlaySelected),
            ("Extra", main.OnExtraSubmitted, main.OnExtraSelected),
            ("Quit", main.OnExitSubmitted, main.OnExitSelected),
        };
        foreach ((string name, Action submit, Action select) in buttons)
            t.Trigger(Button(main.gameObject, name, submit), select);
        main.first = main.GetChild("Story");
        t.root.firstMenu = main;

        t.chara = t.Menu<CharaSelect>(go, "CharaSelect");
        t.chara.musics = main.musics;
        t.chara.gameObject.AddComponent<AudioSource>();
        // One PlayerSelect slot per possible player, named PlayerSelect1 up to PlayerSelect
        // followed by maxNbPlayer.
        for (int i = 1; i <= GameManager.maxNbPlayer; i++)
        {
            GameObject slot = Node("PlayerSelect" + i, t.chara.gameObject, true);
            slot.AddComponent<Animator>();
            Node("Name", slot).AddComponent<TextMeshProUGUI>();
            slot.AddComponent<PlayerSelect>();
        }

        t.versus = t.Menu<AnimatedSubMenu>(go, "VersusMenu");
        // VersusMenu sits on the same object as its AnimatedSubMenu. A play mode change calls it,
        // and the selector's index is dropped.
        VersusMenu versus = t.versus.gameObject.AddComponent<VersusMenu>();
        foreach (string s in new[] { "PlayModeSelector", "ParameterSelector", "SuperPowerSelector", "EnemySelector" })
            t.Selector(t.versus.gameObject, s);
        t.versus.GetChildComponent<Selector>("PlayModeSelector").onValueChanged.AddListener(i => versus.OnPlayModeSelectorChanged());
        Button(t.versus.gameObject, "Start", versus.OnStartButtonClicked);
        t.versus.first = t.versus.GetChild("PlayModeSelector");

        t.parameters = t.Menu<AnimatedSubMenu>(go, "Parameters");
        t.audio = t.Menu<AudioMenu>(go, "Audio");
        t.display = t.Menu<DisplayMenu>(go, "Display");
        t.controlSelect = t.Menu<ControlSelectMenu>(go, "ControlSelect");
        t.control = t.Menu<ControlMenu>(go, "Control");
        // These lambdas capture t, so the target menus are read through t.root when the button is
        // clicked.
        t.parameters.first = Button(t.parameters.gameObject, "AudioButton", () => t.root.EnterSubMenu(t.audio)).gameObject;
        Button(t.parameters.gameObject, "DisplayButton", () => t.root.EnterSubMenu(t.display));
        Button(t.parameters.gameObject, "ControlButton", () => t.root.EnterSubMenu(t.controlSelect));
        Selector language = t.Selector(t.parameters.gameObject, "LanguageSelector");
        // The language list is the translations' names in their stored order, so the selector's
        // index and usedTranslation share the same numbering.
        var translations = TranslationManager.instance.availableTranslations;
        string[] names = new string[translations.Count];
        for (int i = 0; i < names.Length; i++)
            names[i] = translations[i].name;
        language.list = names;
        language.index = TranslationManager.instance.usedTranslation;
        language.onValueChanged.AddListener(i => TranslationManager.instance.usedTranslation = i);

        AudioMenu audio = (AudioMenu)t.audio;
        // This needs the AudioManager that the main scene created, or FindObjectOfType returns
        // null and the access fails.
        audio.mainMixer = UnityEngine.Object.FindObjectOfType<AudioManager>().mainMixer;
        foreach (string s in new[] { "Master", "SFX", "Music" })
        {
            GameObject slider = Control(s, t.audio.gameObject);
            slider.AddComponent<Button>();
            Node("Fill", slider).AddComponent<Image>();
            slider.AddComponent<MenuSlider>();
        }
        audio.GetChildComponent<MenuSlider>("Master").onValueChanged.AddListener(audio.OnMasterSliderChange);
        audio.GetChildComponent<MenuSlider>("SFX").onValueChanged.AddListener(audio.OnEffectsSliderChange);
        // Only the SFX slider also reports while it moves, besides its value change.
        audio.GetChildComponent<MenuSlider>("SFX").onMoved.AddListener(audio.OnEffectsSliderMoved);
        audio.GetChildComponent<MenuSlider>("Music").onValueChanged.AddListener(audio.OnMusicSliderChange);
        audio.first = audio.GetChild("Master");

        foreach (string s in new[] { "ResolutionSelector", "FullScreenSelector", "VSyncSelector" })
            t.Selector(t.display.gameObject, s);
        Button(t.display.gameObject, "Apply", ((DisplayMenu)t.display).OnApplyButtonClicked);
        t.display.first = t.display.GetChild("ResolutionSelector");

        // The controls: START on a controller in ControlSelect enters Control, a row a button, scrolled into view.
        Node("Text", t.controlSelect.gameObject).AddComponent<TextMeshProUGUI>();
        // ControlSelect has no selectable control of its own, so the menu's own object is the
        // first selection.
        t.controlSelect.first = t.controlSelect.gameObject;
        ControlMenu control = (ControlMenu)t.control;
        // Content is nested as ScrollViewFrame / ScrollView / Viewport / Content under the Control
        // menu, and the rows are placed inside it.
        GameObject content = Node("Content", Node("Viewport", Node("ScrollView", Node("ScrollViewFrame", control.gameObject, true), true), true), true);
        var rows = new (string, Action)[]
        {
            ("Up", control.AssignUp), ("Down", control.AssignDown), ("Left", control.AssignLeft), ("Right", control.AssignRight),
            ("Ladder", control.AssignLadder), ("Attack", control.AssignAttack), ("PowerUp", control.AssignPowerUp), ("Power", control.AssignSuperPower),
        };
        var rowButtons = new MenuScrollViewButton[rows.Length];
        for (int i = 0; i < rows.Length; i++)
        {
            (string name, Action assign) = rows[i];
            // Each row is a Control named after the action, for example "Up", with a child
            // "UpButton" that carries the MenuScrollViewButton.
            rowButtons[i] = Node(name + "Button", Control(name, content, true)).AddComponent<MenuScrollViewButton>();
            rowButtons[i].onClick.AddListener(() => assign());
        }
        for (int i = 0; i < rows.Length; i++)
        {
            // The navigation wraps around: with 8 rows, row 0's above is row (0+8-1)%8 = 7, and
            // row 7's below is row (7+1)%8 = 0.
            rowButtons[i].above = rowButtons[(i + rows.Length - 1) % rows.Length].gameObject;
            rowButtons[i].below = rowButtons[(i + 1) % rows.Length].gameObject;
        }

        HowToPlayMenu howToPlay = t.Menu<HowToPlayMenu>(go, "HowToPlay");
        howToPlay.first = howToPlay.gameObject;

        t.extra = t.Menu<AnimatedSubMenu>(go, "Extra");
        GameObject gallery = Control("Gallery", t.extra.gameObject, true);
        gallery.AddComponent<Animator>();
        gallery.AddComponent<Canvas>();
        gallery.AddComponent<Selectable>();
        Node("Background", gallery).AddComponent<Image>();
        GameObject pages = Node("Pages", gallery, true);
        // Three page nodes: Page1, Page2 and Page3.
        for (int i = 1; i <= 3; i++)
            Node("Page" + i, pages, true);
        Gallery g = gallery.AddComponent<Gallery>();
        // Gallery's helper and allowZoom are private serialized fields, so they are written
        // through reflection.
        Set(g, "helper", t.helper);
        Set(g, "allowZoom", true);
        t.extra.first = gallery;
        Button(t.extra.gameObject, "Credits", main.OnCreditSubmitted);
        Button(t.extra.gameObject, "ClearAchievements", main.OnClearAchievements);

        // Activating the root wakes the whole built tree at once.
        go.SetActive(true);
        return t;
    }
}
