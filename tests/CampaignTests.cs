using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static CampaignKit;

[Collection("Engine")]
public class CampaignTests
{
    // Holding SUBMIT for a second skips the intro (a shorter hold does not); its end starts the first level.
    [Fact]
    public void IntroSkippedByHoldingSubmitOrEndedStartsTheFirstLevel()
    {
        Engine.Reset();
        GameManager manager = Launch(1);
        manager.GoToIntro();
        Reach("Intro");

        Hold(KeyCode.Return, 0.5f);
        Engine.Frames(10);
        Assert.Equal("Intro", Active);
        Hold(KeyCode.Return, 1.1f);
        Reach("Level_Tuto_1");
        Assert.Equal(-1f, manager.swampTime);

        manager.firstLevel = GameManager.firstSwampLevel;
        manager.GoToIntro();
        Reach("Intro");
        Engine.Frames(240);
        Assert.Equal("Intro", Active);
        Reach("Level_Swamp_1");
    }

    // The players appear at the spawns; every flower claimed wins the level; the next one slides in from
    // the right; the world's timer counts.
    [Fact]
    public void LevelWonByItsFlowersSlidesToTheNextOne()
    {
        Engine.Reset();
        GameManager manager = Launch(1, 2);
        manager.GoToLevel(GameManager.firstSwampLevel);
        Reach("Level_Swamp_1");
        GameObject first = Root();
        Engine.Frames(60);
        for (int i = 0; i < 2; i++)
        {
            Avatar avatar = manager.GetPlayer(i).avatarComponent;
            Assert.True(avatar.gameObject.activeInHierarchy);
            Assert.Same(first.transform, avatar.transform.parent);
            Assert.Equal(2f * i - 3f, avatar.transform.position.x, 1);
        }
        Assert.True(BaseLevel.current.playing);

        ClaimAll(1);
        Engine.Frames(100);
        Assert.Equal("Level_Swamp_2", Active);
        GameObject second = Root();
        Assert.InRange(second.transform.position.x, 1f, 34f);
        Assert.InRange(first.transform.position.x, -34f, -1f);

        float time = manager.swampTime;
        Engine.Frames(150);
        Assert.False(SceneManager.GetSceneByName("Level_Swamp_1").isLoaded);
        Assert.Equal(0f, second.transform.position.x);
        Assert.True(BaseLevel.current.playing);
        Assert.Same(second.transform, manager.GetPlayer(0).avatarGameObject.transform.parent);
        Assert.InRange(manager.swampTime, time + 1f, time + 3f);
    }

    // A tutorial level is won only once every flower is claimed, then the next one slides in; its sprite
    // shows the key bound to LADDER.
    [Fact]
    public void TutorialLevelWonWhenEveryFlowerIsClaimed()
    {
        Engine.Reset();
        GameManager manager = Launch(1);
        manager.GoToLevel(GameManager.firstTutoLevel);
        Reach("Level_Tuto_1");
        Engine.Frames(60);
        Assert.Equal("[Space]", Find<TMPro.TextMeshPro>("TutoSprite").text);
        Assert.False(manager.deathAllowed);

        BaseLevel.current.flowers[0].Claim(1);
        Engine.Frames(100);
        Assert.True(BaseLevel.current.playing);
        ClaimAll(1);
        Reach("Level_Tuto_2");
    }

    // The map reached after the tutorial saves the swamp as reached and walks there; in selection mode,
    // left/right move within what is unlocked and SUBMIT starts the world chosen.
    [Fact]
    public void MapSavesTheWorldReachedAndSelectsAWorld()
    {
        Engine.Reset();
        GameManager manager = Launch(1, 2);
        SaveManager.Save = 0;
        manager.GoToLevel(GameManager.firstMapLevel);
        Reach("Map");
        Engine.Frames(5);
        Assert.Equal(1, SaveManager.Save);
        Assert.Equal(1, PlayerPrefs.GetInt("Save"));
        Reach("Level_Swamp_1");

        manager.allowLevelSelection = true;
        manager.GoToLevel(GameManager.firstMapLevel);
        Reach("Map");
        Transform praline = Find<Transform>("Praline");
        SceneKit.Press(KeyCode.RightArrow);
        Engine.Frames(20);
        Assert.Equal(2f, praline.position.x);
        SceneKit.Press(KeyCode.LeftArrow);
        Engine.Frames(20);
        Assert.Equal(0f, praline.position.x);
        SceneKit.Press(KeyCode.Return);
        Reach("Level_Tuto_1");
        Assert.False(manager.allowLevelSelection);
    }

    // The ending's end rolls the credits, which holding SUBMIT skips to the time summary.
    [Fact]
    public void EndingThenCreditsSkippedToTheTimeDisplay()
    {
        Engine.Reset();
        GameManager manager = Launch(1);
        manager.hasCheat = true;
        manager.GoToEnding();
        Reach("Ending");
        Reach("Credits");
        Engine.Frames(100);
        Assert.True(Find<Canvas>("Canvas/Slide").gameObject.activeSelf);

        Hold(KeyCode.Return, 1.1f);
        Reach("TimeDisplay");
        Assert.True(Root().transform.Find("Canvas/Cheat").gameObject.activeSelf);
    }

    // The credits asked from the title's extras go back to the title, not to the time summary.
    [Fact]
    public void CreditsFromTheExtrasReturnToTheTitle()
    {
        Engine.Reset();
        Launch();
        TitleKit.Press(KeyCode.Return);
        Reach("Title");
        Object.FindObjectOfType<MainMenu>().OnCreditSubmitted();
        Reach("Credits");
        Hold(KeyCode.Return, 1.1f);
        Reach("Title");
    }

    // Any player's death spends a life of the master's shared stock; with none left the player stays dead
    // and, all dead, the game is over: retry counts a continue and restarts the world's first level; or title.
    [Fact]
    public void SharedLivesSpentThenGameOverRetriesTheWorldOrReturnsToTitle()
    {
        Engine.Reset();
        GameManager manager = Launch(1, 2);
        Player master = manager.GetMasterPlayer();
        Player second = manager.GetPlayer(1);
        master.nbLife = 1;
        manager.GoToLevel(GameManager.firstSwampLevel);
        Reach("Level_Swamp_1");
        Engine.Frames(60);
        second.avatarComponent.OnHurt(AttackType.ENEMY, null);
        Engine.Frames(160);
        Assert.Equal(0, master.nbLife);
        Assert.True(second.avatarGameObject.activeSelf);

        second.avatarComponent.OnHurt(AttackType.ENEMY, null);
        Engine.Frames(60);
        Assert.True(second.isDead);
        Assert.Equal("Level_Swamp_1", Active);
        master.avatarComponent.OnHurt(AttackType.ENEMY, null);
        Reach("GameOver");
        Assert.Equal(3, manager.nbDeath);

        SceneKit.Press(KeyCode.Return);
        Reach("Level_Swamp_1");
        Assert.Equal(GameManager.firstSwampLevel, manager.firstLevel);
        Assert.Equal(1, manager.nbContinue);
        Assert.Equal(manager.nbLifeCoop, master.nbLife);
        Assert.False(second.isDead);
        Assert.True(SceneKit.Achieved("ACH_ENCORE"));

        master.nbLife = 0;
        Engine.Frames(60);
        master.avatarComponent.OnHurt(AttackType.ENEMY, null);
        second.avatarComponent.OnHurt(AttackType.ENEMY, null);
        Reach("GameOver");
        SceneKit.Press(KeyCode.DownArrow);
        SceneKit.Press(KeyCode.Return);
        Reach("Title");
    }

    // Paused at the top of the pause menu, up down right left twice then CANCEL grants the lives; a wrong
    // input on the way resets the sequence, and CANCEL then only closes the menu.
    [Fact]
    public void CheatCodeInThePauseMenuGrantsLives()
    {
        Engine.Reset();
        GameManager manager = Launch(1);
        manager.GoToLevel(GameManager.firstSwampLevel);
        Reach("Level_Swamp_1");
        Engine.Frames(60);
        KeyCode[] code = { KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.LeftArrow };

        SceneKit.Press(KeyCode.Escape);
        Assert.True(TimeManager.instance.paused);
        for (int i = 0; i < code.Length; i++)
        {
            if (i == 4)
                SceneKit.Press(KeyCode.X);
            SceneKit.Press(code[i]);
        }
        SceneKit.Press(KeyCode.Backspace);
        Engine.Frames(40);
        Assert.False(TimeManager.instance.paused);
        Assert.Equal(manager.nbLifeCoop, manager.GetMasterPlayer().nbLife);

        SceneKit.Press(KeyCode.Escape);
        foreach (KeyCode key in code)
            SceneKit.Press(key);
        SceneKit.Press(KeyCode.Backspace);
        Engine.Frames(40);
        Assert.Equal(GameManager.maxLife, manager.GetMasterPlayer().nbLife);
        Assert.True(manager.hasCheat);
        Assert.True(SceneKit.Achieved("ACH_LCODE"));
        Assert.False(TimeManager.instance.paused);
    }
}
