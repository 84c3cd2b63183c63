using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class MenuTests
{
    static GameObject Selected
    {
        get { return EventSystem.current.currentSelectedGameObject; }
    }

    static bool DialogOpen
    {
        get { return ModalDialog.instance.opened; }
    }

    // The arrows move through the title's buttons; a sub menu opens once the main menu is hidden, with its name
    // in the header; back returns to the button left.
    [Fact]
    public void TitleMenuEntersSubMenusAndGoesBack()
    {
        Title t = TitleKit.Boot();
        Assert.Equal(t.main.first, Selected);

        TitleKit.Press(KeyCode.DownArrow);
        TitleKit.Press(KeyCode.DownArrow);
        Assert.Equal(t.Find("MainMenu/Parameters"), Selected);
        Assert.True(t.main.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Options"));
        TitleKit.Press(KeyCode.Return);
        TitleKit.Until(() => t.parameters.state == UIState.SHOWN);
        Assert.False(t.main.gameObject.activeSelf);
        Assert.Equal(1, t.root.stackCount);
        Assert.Equal("Parameters", t.header.GetComponent<TextMeshProUGUI>().text);

        TitleKit.Press(KeyCode.Backspace);
        TitleKit.Until(() => t.main.state == UIState.SHOWN);
        Assert.False(t.parameters.gameObject.activeSelf);
        Assert.Equal(0, t.root.stackCount);
        Assert.Equal(t.Find("MainMenu/Parameters"), Selected);

        TitleKit.Press(KeyCode.UpArrow);
        TitleKit.Press(KeyCode.UpArrow);
        TitleKit.Press(KeyCode.Return);
        TitleKit.Until(() => t.chara.state == UIState.SHOWN);
        Assert.Equal(PlayMode.COOP, GameManager.instance.playMode);
        TitleKit.Press(KeyCode.Backspace);
        TitleKit.Until(() => t.main.state == UIState.SHOWN);
        Assert.False(t.chara.gameObject.activeSelf);
    }

    // Quitting asks first; no keeps the menu and its button, yes quits half a second later.
    [Fact]
    public void QuitAsksForConfirmation()
    {
        Title t = TitleKit.Boot();
        GameObject quit = t.Find("MainMenu/Quit");
        TitleKit.Select(quit);
        TitleKit.Press(KeyCode.Return);
        Assert.True(DialogOpen);
        Assert.Equal("No", Selected.name);

        TitleKit.Press(KeyCode.Return);
        Assert.False(DialogOpen);
        Assert.Equal(quit, Selected);
        Engine.Frames(50);
        Assert.False(Application.isQuitting);

        TitleKit.Press(KeyCode.Return);
        TitleKit.Select(ModalDialog.instance.GetChild("Canvas/Yes"));
        TitleKit.Press(KeyCode.Return);
        Assert.True(t.root.locked);
        TitleKit.Until(() => Application.isQuitting, 30);
    }

    // The gallery turns its pages with left and right and stops at the last; cancel leaves the extras.
    [Fact]
    public void GalleryTurnsPagesUpToTheLast()
    {
        Title t = TitleKit.Boot();
        TitleKit.Open(t, "MainMenu/Extra", t.extra);
        GameObject gallery = t.Find("Extra/Gallery");
        Assert.Equal(gallery, Selected);
        Assert.True(t.Find("Extra/Gallery/Pages/Page1").activeSelf);

        for (int i = 0; i < 3; i++)
            TitleKit.Press(KeyCode.RightArrow);
        Assert.True(t.Find("Extra/Gallery/Pages/Page3").activeSelf);
        Assert.False(t.Find("Extra/Gallery/Pages/Page2").activeSelf);
        Assert.True(gallery.GetComponent<Animator>().GetBool("LockedRight"));

        TitleKit.Press(KeyCode.LeftArrow);
        TitleKit.Press(KeyCode.LeftArrow);
        Assert.True(t.Find("Extra/Gallery/Pages/Page1").activeSelf);

        TitleKit.Press(KeyCode.Backspace);
        TitleKit.Until(() => t.main.state == UIState.SHOWN);
    }

    // The how-to-play page shows the glyphs of the controller last used.
    [Fact]
    public void HowToPlayFollowsTheLastControllerUsed()
    {
        Title t = TitleKit.Boot();
        TitleKit.Open(t, "MainMenu/HowToPlay", t.Find("HowToPlay").GetComponent<SubMenu>());
        TitleKit.Press(KeyCode.Joystick2Button3);
        Assert.Equal(2, InputDisplay.controller);
        TitleKit.Press(KeyCode.X);
        Assert.Equal(0, InputDisplay.controller);
    }

    // START opens a slot per controller, left/right skips characters taken, SUBMIT creates the player,
    // a third controller finds no slot in co-op, START starts the story's intro.
    [Fact]
    public void TwoPlayersJoinAndStartTheStory()
    {
        Title t = TitleKit.Boot();
        TitleKit.Open(t, "MainMenu/Story", t.chara);
        PlayerSelect one = t.chara.GetChildComponent<PlayerSelect>("PlayerSelect1");
        PlayerSelect two = t.chara.GetChildComponent<PlayerSelect>("PlayerSelect2");

        TitleKit.Press(KeyCode.Return);
        TitleKit.Press(KeyCode.Joystick1Button7);
        Assert.Equal((0, 1), (one.controller, one.character));
        Assert.Equal((1, 2), (two.controller, two.character));

        TitleKit.Press(KeyCode.Return);
        Assert.True(one.validated);
        Input.SetAxis("Joystick1Axis6", -1f);
        Engine.Frame();
        Input.SetAxis("Joystick1Axis6", 0f);
        Engine.Frame();
        Assert.Equal(4, two.character);
        TitleKit.Press(KeyCode.Joystick1Button0);
        Assert.True(two.validated);

        TitleKit.Press(KeyCode.Joystick2Button7);
        Assert.False(t.chara.GetChild("PlayerSelect3").activeSelf);
        Assert.Equal(2, GameManager.instance.GetNbPlayer());
        Assert.Equal(4, GameManager.instance.GetPlayer(GameManager.instance.GetPlayerUsingController(1)).character);

        TitleKit.Press(KeyCode.Return);
        TitleKit.Until(() => SceneManager.GetSceneByName("Intro").isLoaded);
        Assert.Equal(0, GameManager.instance.firstLevel);
        Assert.Equal(2, GameManager.instance.GetNbPlayer());
    }

    // The versus selectors set the match in GameManager and are kept in the PlayerPrefs.
    [Fact]
    public void VersusSettingsGoToGameManagerAndPrefs()
    {
        Title t = TitleKit.Boot();
        TitleKit.Open(t, "MainMenu/Versus", t.versus);

        TitleKit.Select(t.Find("VersusMenu/PlayModeSelector"));
        TitleKit.Press(KeyCode.RightArrow);
        TitleKit.Select(t.Find("VersusMenu/ParameterSelector"));
        TitleKit.Press(KeyCode.RightArrow);
        TitleKit.Press(KeyCode.RightArrow);
        Assert.Equal("5", t.Find("VersusMenu/ParameterSelector/Value").GetComponent<TextMeshProUGUI>().text);
        Assert.DoesNotContain("!!!", t.Find("VersusMenu/ParameterSelector/Title").GetComponent<TextMeshProUGUI>().text);
        TitleKit.Select(t.Find("VersusMenu/EnemySelector"));
        TitleKit.Press(KeyCode.RightArrow);

        TitleKit.Select(t.Find("VersusMenu/Start"));
        TitleKit.Press(KeyCode.Return);
        Assert.Equal(PlayMode.DEATH_MATCH, GameManager.instance.playMode);
        Assert.Equal(4, GameManager.instance.initialNbLife);
        Assert.False(GameManager.instance.enemySpawnEnabled);
        Assert.True(GameManager.instance.superPowerAllowed);
        Assert.Equal(1, PlayerPrefs.GetInt("VersusPlayMode"));
        Assert.Equal(2, PlayerPrefs.GetInt("VersusNbLife"));
        Assert.Equal(1, PlayerPrefs.GetInt("VersusEnemySpawn"));
        TitleKit.Until(() => t.chara.state == UIState.SHOWN);
        Assert.True(t.chara.GetChild("PlayerSelect4").activeSelf);
    }

    // A slider step changes the mixer's volume, saved on quit and set again at the next launch.
    [Fact]
    public void AudioSliderSetsTheMixerKeptAfterRestart()
    {
        Title t = TitleKit.Boot();
        TitleKit.Open(t, "MainMenu/Parameters", t.parameters);
        TitleKit.Open(t, "Parameters/AudioButton", t.audio);
        MenuSlider master = t.audio.GetChildComponent<MenuSlider>("Master");
        Assert.Equal(0.5f, master.value, 3);

        TitleKit.Select(master.gameObject);
        TitleKit.Press(KeyCode.LeftArrow);
        AudioMixer mixer = ((AudioMenu)t.audio).mainMixer;
        mixer.GetFloat("MasterVolume", out float volume);
        Assert.Equal(-12f, volume, 3);
        Application.Quit();

        Engine.Reset();
        MainScene.Build();
        Engine.Frame();
        Object.FindObjectOfType<AudioManager>().mainMixer.GetFloat("MasterVolume", out volume);
        Assert.Equal(-12f, volume, 3);
    }

    // New display settings are applied, then put back when refused or when nobody answers in time.
    [Fact]
    public void DisplaySettingsRevertUnlessConfirmed()
    {
        Title t = TitleKit.Boot();
        TitleKit.Open(t, "MainMenu/Parameters", t.parameters);
        TitleKit.Open(t, "Parameters/DisplayButton", t.display);
        Selector resolution = t.display.GetChildComponent<Selector>("ResolutionSelector");
        int width = Screen.width;
        int index = resolution.index;

        for (int answer = 0; answer < 2; answer++)
        {
            TitleKit.Select(resolution.gameObject);
            TitleKit.Press(KeyCode.RightArrow);
            TitleKit.Select(t.Find("Display/Apply"));
            TitleKit.Press(KeyCode.Return);
            Assert.NotEqual(width, Screen.width);
            Assert.True(DialogOpen);
            if (answer == 0)
                TitleKit.Press(KeyCode.Return);
            else
                TitleKit.Until(() => !DialogOpen);
            Assert.Equal(width, Screen.width);
            Assert.Equal(index, resolution.index);
        }
    }

    // The game launched, a co-op level played by a keyboard player, MENU pressed: gives the "Game" scene's pause menu.
    static InGameMenu Pause()
    {
        Engine.Reset();
        CampaignKit.Launch(1).GoToLevel(GameManager.firstSwampLevel);
        CampaignKit.Reach("Level_Swamp_1");
        TitleKit.Press(KeyCode.Escape);
        return Object.FindObjectOfType<InGameMenu>();
    }

    // MENU pauses the game and resumes it; return to title asks first, then loads the title.
    [Fact]
    public void PauseResumesOrReturnsToTitle()
    {
        InGameMenu menu = Pause();
        GameObject canvas = menu.GetChild("MenuCanvas");
        Assert.True(TimeManager.instance.paused);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(menu.GetChild("MenuCanvas/PauseMenu").activeSelf);
        TitleKit.Press(KeyCode.Backspace);
        Engine.Frame();
        Assert.False(canvas.activeSelf);
        Assert.False(TimeManager.instance.paused);

        TitleKit.Press(KeyCode.Escape);
        TitleKit.Press(KeyCode.DownArrow);
        TitleKit.Press(KeyCode.Return);
        Assert.True(DialogOpen);
        TitleKit.Press(KeyCode.LeftArrow);
        TitleKit.Press(KeyCode.Return);
        TitleKit.Until(() => Object.FindObjectOfType<MainMenu>() != null && Object.FindObjectOfType<MainMenu>().state == UIState.SHOWN);
        Assert.Equal(0, GameManager.instance.GetNbPlayer());
        Assert.Equal(0, GameManager.instance.initialController);
    }

    // An open question takes the input of the menus: MENU leaves the pause menu open under it.
    [Fact]
    public void MenuKeepsThePauseUnderAnOpenQuestion()
    {
        InGameMenu menu = Pause();
        menu.OnReturnToTitleClicked();
        TitleKit.Press(KeyCode.Escape);
        Engine.Frame();
        Assert.True(DialogOpen);
        Assert.True(TimeManager.instance.paused);
        Assert.True(menu.GetChild("MenuCanvas").activeSelf);
    }

    // One menu at a time: the next one shows only once the current is hidden, and input waits for it to be shown.
    [Fact]
    public void SubMenuShowsAfterTheMainMenuHidAndIgnoresInputMeanwhile()
    {
        Title t = TitleKit.Boot();
        TitleKit.Select(t.Find("MainMenu/Parameters"));
        Input.SetKey(KeyCode.Return, true);
        Engine.Frame();
        Input.SetKey(KeyCode.Return, false);
        Input.SetKey(KeyCode.Backspace, true);
        while (t.parameters.state != UIState.SHOWN)
        {
            Assert.True(t.root.locked);
            Assert.False(t.parameters.gameObject.activeSelf && t.main.state != UIState.HIDDEN);
            Engine.Frame();
            Input.SetKey(KeyCode.Backspace, !Input.GetKey(KeyCode.Backspace));
        }
        Assert.Equal(1, t.root.stackCount);
    }

    // A slot's CANCEL first withdraws its player, then closes it; only then does CANCEL leave the character select.
    [Fact]
    public void CancelWithdrawsThePlayerThenClosesTheSlot()
    {
        Title t = TitleKit.Boot();
        TitleKit.Open(t, "MainMenu/Story", t.chara);
        PlayerSelect one = t.chara.GetChildComponent<PlayerSelect>("PlayerSelect1");
        TitleKit.Press(KeyCode.Return);
        TitleKit.Press(KeyCode.Return);
        Assert.Equal(1, GameManager.instance.GetNbPlayer());

        TitleKit.Press(KeyCode.Backspace);
        Assert.Equal((true, false, 0), (one.opened, one.validated, GameManager.instance.GetNbPlayer()));
        TitleKit.Press(KeyCode.Backspace);
        Assert.Equal((false, -1, 0), (one.opened, one.controller, one.character));
        Assert.Equal(UIState.SHOWN, t.chara.state);
        TitleKit.Press(KeyCode.Backspace);
        TitleKit.Until(() => t.main.state == UIState.SHOWN);
    }
}
