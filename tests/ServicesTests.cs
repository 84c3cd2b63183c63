using TMPro;
using UnityEngine;
using Steamworks;
using Xunit;

[Collection("Engine")]
public class ServicesTests
{
    // The map raises the save past the tutorial; it is written and read back at the next launch.
    [Fact]
    public void SaveRaisedByTheMapIsReadBackAfterARestart()
    {
        Engine.Reset();
        PlayerPrefs.DeleteKey("Save");
        GameManager manager = CampaignKit.Launch(1);
        Assert.Equal(0, SaveManager.Save);

        manager.GoToLevel(GameManager.firstMapLevel);
        CampaignKit.Reach("Map");
        Assert.Equal(1, SaveManager.Save);

        Engine.Reset();
        Assert.Equal(1, PlayerPrefs.GetInt("Save"));
        SceneKit.Launch(Scenes.Fill);
        Assert.True(SaveManager.IsInitialized);
        Assert.Equal(1, SaveManager.Save);
    }

    // A new save starts the story with the tutorial, a saved one (as the map leaves it) at the map with the world selection.
    [Fact]
    public void ANewSaveStartsTheTutorial_ASavedOneTheMap()
    {
        StartStory(0);
        Assert.Equal(GameManager.firstTutoLevel, GameManager.instance.firstLevel);
        Assert.False(GameManager.instance.allowLevelSelection);

        StartStory(3);
        Assert.Equal(GameManager.firstMapLevel, GameManager.instance.firstLevel);
        Assert.True(GameManager.instance.allowLevelSelection);
    }

    // From the title (a fresh install): Story, then a gamepad joins, validates and starts.
    static void StartStory(int save)
    {
        Title t = TitleKit.Boot();
        SaveManager.Save = save;
        TitleKit.Press(KeyCode.Return);
        TitleKit.Until(() => t.chara.state == UIState.SHOWN);
        TitleKit.Press(KeyCode.Joystick1Button7);
        TitleKit.Press(KeyCode.Joystick1Button0);
        TitleKit.Press(KeyCode.Joystick1Button7);
        TitleKit.Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Intro");
    }

    // An unlock reaches Steam only once the stats asked at launch have arrived; clearing resets them.
    [Fact]
    public void UnlockReachesSteamOnceStatsArrived_ClearResets()
    {
        Engine.Reset();
        MainScene.Build();
        Achievement.Unlock("ACH_PEACE");
        Engine.Frame();
        Assert.False(SceneKit.Achieved("ACH_PEACE"));

        Achievement.Unlock("ACH_PEACE");
        Achievement.Unlock("ACH_PEACE");
        Engine.Frame();
        Assert.True(SceneKit.Achieved("ACH_PEACE"));
        Assert.False(SceneKit.Achieved("ACH_DEFI"));

        Achievement.Clear();
        Assert.False(SceneKit.Achieved("ACH_PEACE"));
        Achievement.Unlock("ACH_PEACE");
        Assert.True(SceneKit.Achieved("ACH_PEACE"));
    }

    // +clear_ach resets the user's achievements at launch, before the stats have arrived.
    [Fact]
    public void ClearingAtLaunchResetsTheAchievementsTheUserHeld()
    {
        Engine.Reset();
        SteamAPI.Init(); // a run before this one left ACH_PEACE to the user
        SteamUserStats.RequestCurrentStats();
        SteamAPI.RunCallbacks();
        SteamUserStats.SetAchievement("ACH_PEACE");
        SteamAPI.Shutdown();

        MainScene.Build();
        SteamManager.ClearAchievements(); // what GameManager.Awake does with +clear_ach
        Engine.Frame();
        Assert.False(SceneKit.Achieved("ACH_PEACE"));
    }

    static TextMeshProUGUI Text(string tag)
    {
        GameObject go = new GameObject(tag);
        go.SetActive(false);
        TextMeshProUGUI text = go.AddComponent<TextMeshProUGUI>();
        go.AddComponent<TextTranslator>().key = tag;
        go.SetActive(true);
        return text;
    }

    static int IndexOf(string language)
    {
        var translations = TranslationManager.instance.availableTranslations;
        for (int i = 0; i < translations.Count; i++)
            if (translations[i].path == language)
                return i;
        return -1;
    }

    // Switching the language translates the texts again; an unknown tag shows as such.
    [Fact]
    public void SwitchingLanguageRetranslatesTexts()
    {
        Engine.Reset();
        PlayerPrefs.DeleteKey("Lang");
        Application.systemLanguage = SystemLanguage.English;
        SceneKit.Launch(Scenes.Fill);
        TextMeshProUGUI yes = Text("BUTTON_YES");
        TextMeshProUGUI unknown = Text("NO_SUCH_TAG");
        Engine.Frame();
        Assert.Equal("Yes", yes.text);
        Assert.Equal("!!!NO_SUCH_TAG!!!", unknown.text);

        TranslationManager.instance.usedTranslation = IndexOf("French");
        Assert.Equal("Oui", yes.text);
        Assert.Equal("!!!NO_SUCH_TAG!!!", unknown.text);
        Assert.Same(Translator.font, yes.font);
    }

    // The language chosen is saved on quit and wins over the system's at the next launch.
    [Fact]
    public void SavedLanguageIsUsedAtTheNextLaunch()
    {
        Engine.Reset();
        PlayerPrefs.DeleteKey("Lang");
        Application.systemLanguage = SystemLanguage.English;
        SceneKit.Launch(Scenes.Fill);
        TranslationManager.instance.usedTranslation = IndexOf("French");
        Application.Quit();

        Engine.Reset();
        Application.systemLanguage = SystemLanguage.English;
        SceneKit.Launch(Scenes.Fill);
        Assert.Equal(IndexOf("French"), TranslationManager.instance.usedTranslation);
        Assert.Equal("Non", Text("BUTTON_NO").text);
        PlayerPrefs.DeleteKey("Lang");
    }

    // The display settings applied are written when the game is quit (Quit, yes) and set again at the next
    // launch, whatever the screen starts with.
    [Fact]
    public void DisplaySettingsAreKeptAcrossARestart()
    {
        Screen.SetResolution(1920, 1080, true);
        QualitySettings.vSyncCount = 1;
        Title t = TitleKit.Boot();
        Assert.True(ResolutionManager.enabled);
        int small = System.Array.IndexOf(ResolutionManager.resolutionStrings, "1280 x 720");
        Assert.Equal(ResolutionManager.resolutionStrings.Length, new System.Collections.Generic.HashSet<string>(ResolutionManager.resolutionStrings).Count);

        ResolutionManager.Apply(small, false, false);
        TitleKit.Select(t.Find("MainMenu/Quit"));
        TitleKit.Press(KeyCode.Return);
        TitleKit.Press(KeyCode.LeftArrow);
        TitleKit.Press(KeyCode.Return);
        TitleKit.Until(() => Application.isQuitting);
        Assert.Equal(1280, PlayerPrefs.GetInt("ScreenWidth"));

        Engine.Reset();
        Screen.SetResolution(1920, 1080, true);
        QualitySettings.vSyncCount = 1;
        SceneKit.Launch(Scenes.Fill);
        Assert.Equal(small, ResolutionManager.currentResolutionIndex);
        Assert.Equal(1280, Screen.width);
        Assert.False(Screen.fullScreen);
        Assert.Equal(0, QualitySettings.vSyncCount);

        ResolutionManager.Apply(System.Array.IndexOf(ResolutionManager.resolutionStrings, "1920 x 1080"), true, true);
        Engine.Reset();
    }
}
