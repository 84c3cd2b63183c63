using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static SceneKit;
using static VersusKit;

[Collection("Engine")]
public class VersusTests
{
    // Controller 0 (keyboard) or 1 holds up or down while LADDER is pressed, until the next fixed step has read both
    static void BuildLadder(int controller, float direction)
    {
        KeyCode arrow = direction > 0f ? KeyCode.UpArrow : KeyCode.DownArrow;
        if (controller == 0)
            Input.SetKey(arrow, true);
        else
            Input.SetAxis("Joystick1Axis2", -direction);
        Press(controller == 0 ? KeyCode.Space : KeyCode.Joystick1Button0);
        Engine.Frame();
        Input.SetKey(arrow, false);
        Input.SetAxis("Joystick1Axis2", 0f);
    }

    // Where the ladder of that character stands, or null
    static Vector2? Built(int character)
    {
        foreach (PlayerLadder ladder in Object.FindObjectsOfType<PlayerLadder>())
            if (ladder.character == character)
                return ladder.transform.position;
        return null;
    }

    // LADDER + up builds a ladder on the column above, + down below; none while falling or under a block.
    [Fact]
    public void LadderBuiltAboveOrBelow_RefusedInTheAirOrUnderABlock()
    {
        Engine.Reset();
        GameManager manager = Launch();
        Play(manager, PlayMode.COOP, 1, 2);
        Avatar(0).position = new Vector2(-4f, 3f);
        BuildLadder(0, 1f);
        Assert.Null(Built(1));

        Engine.Frames(30);
        BuildLadder(0, 1f);
        Assert.Equal(-3.5f, Built(1).Value.x);
        Assert.True(Built(1).Value.y > Avatar(0).position.y);

        GameObject root = BaseLevel.current.gameObject;
        GameObject[] blocks = { Block(root, 0.5f, 3f), Block(root, -0.5f, 3f) };
        BuildLadder(1, 1f);
        Assert.Null(Built(2));
        foreach (GameObject block in blocks)
            block.SetActive(false);
        BuildLadder(1, -1f);
        Assert.Equal(0.5f, Built(2).Value.x);
        Assert.True(Built(2).Value.y < Avatar(1).position.y);
    }

    static FlowerBlock FlowerAt(float x)
    {
        foreach (FlowerBlock flower in Object.FindObjectsOfType<FlowerBlock>())
            if (flower.transform.position.x == x)
                return flower;
        return null;
    }

    // In co-op the flower first claimed keeps its colour and fills that player's gauge toward the co-op cost;
    // a flower eater walking over a flower wilts it.
    [Fact]
    public void CoopFlowersStayClaimed_AFlowerEaterWiltsThem()
    {
        Engine.Reset();
        GameManager manager = Launch();
        Play(manager, PlayMode.COOP, 1, 2);
        Avatar kuku = Place(0, -4f), cuicui = Place(1, 0f);
        Walk(1, 1f, () => cuicui.position.x > 3f);
        Walk(0, 1f, () => kuku.position.x > 2.5f);

        Assert.Equal(1, FlowerAt(-2f).character);
        Assert.Equal(2, FlowerAt(2f).character);
        Assert.Equal((1, kuku.nbFlowerForPowerCoop), (kuku.player.nbFlowerForSuperPower, kuku.player.nbRequiredFlowerForSuperPower));
        Assert.Equal(1, cuicui.player.nbFlowerForSuperPower);

        Activate(Enemy<DieOnHitTrait, CycleMoveTrait>(BaseLevel.current.gameObject, -6f, 1.31f)).gameObject.AddComponent<FlowerEaterTrait>();
        Engine.Frames(80);
        Assert.False(FlowerAt(-2f).isFlowered);
    }

    // In versus a flower is stolen from another player, but claiming one's own again gives nothing; a death in
    // time attack costs the time attack share of the gauge.
    [Fact]
    public void VersusFlowersAreStolenNotReclaimed()
    {
        Engine.Reset();
        GameManager manager = Launch();
        Play(manager, PlayMode.TIME_ATTACK, 1, 2);
        Avatar kuku = Place(0, -4f), cuicui = Place(1, 0f);
        Walk(1, 1f, () => cuicui.position.x > 3f);
        Walk(0, 1f, () => kuku.position.x > 2.5f);
        Walk(0, -1f, () => kuku.position.x < -3f);

        Assert.Equal(1, FlowerAt(2f).character);
        Assert.Equal((2, kuku.nbFlowerForPowerTimeMatch), (kuku.player.nbFlowerForSuperPower, kuku.player.nbRequiredFlowerForSuperPower));

        kuku.flowerLossTimeMatch = 0.1f;
        Trap(-10f);
        Place(0, -10f);
        Engine.Frames(5);
        Assert.Equal(1, kuku.player.nbFlowerForSuperPower);
    }

    // A power-up is picked up unless one is held, rolls on the HUD, then fires a missile that kills ahead.
    [Fact]
    public void APowerUpPickedUpRollsOnTheHudThenFiresAMissile()
    {
        Engine.Reset();
        GameManager manager = Launch();
        Play(manager, PlayMode.COOP, 1);
        Avatar kuku = Place(0, -4f);
        GameObject root = BaseLevel.current.gameObject;
        Character enemy = Activate(Enemy<DieOnHitTrait, CycleMoveTrait>(root, 3f, 1.31f, 0f));
        PowerUp(root, -4f, PowerUpType.MISSILE);
        Engine.Frames(5);
        PowerUp mine = PowerUp(root, -4f, PowerUpType.MINE);
        Engine.Frames(5);
        Image slot = Hud<Image>("CoopHud/PlayerHud1/Opened/PowerUpScale/PowerUp");
        Assert.Equal(PowerUpType.MISSILE, kuku.player.powerUp);
        Assert.True(mine.gameObject.activeSelf);
        Assert.True(slot.enabled);

        Press(KeyCode.C);
        Assert.Equal(PowerUpType.MISSILE, kuku.player.powerUp);
        Engine.Frames(50);
        Assert.Same(Hud<PlayerHud>("CoopHud/PlayerHud1").powerUpSprites[0], slot.sprite);
        Press(KeyCode.C);
        Engine.Frames(40);
        Assert.True(enemy.isDead);
        Assert.Equal(PowerUpType.MINE, kuku.player.powerUp);
        Assert.False(mine.gameObject.activeSelf);
    }

    // A mine is dropped onto the floor and a bomb explodes where it was dropped, each from its pool.
    [Fact]
    public void AMineLiesOnTheFloor_ABombExplodesAroundIt()
    {
        Engine.Reset();
        GameManager manager = Launch();
        Play(manager, PlayMode.COOP, 1);
        Avatar kuku = Place(0, -4f);
        GameObject root = BaseLevel.current.gameObject;
        PowerUp(root, -4f, PowerUpType.MINE);
        Engine.Frames(60);
        Press(KeyCode.C);
        Walk(0, -1f, () => kuku.position.x < -6f);
        Engine.Frames(20);
        GameObject mine = Pool.GetPool("Mine").GetOldest();
        Assert.Equal(new Vector2(-4f, 0.75f), (Vector2)mine.transform.position);

        Character enemy = Activate(Enemy<DieOnHitTrait, CycleMoveTrait>(root, -7f, 1.31f, 0f));
        PowerUp(root, kuku.position.x, PowerUpType.BOMB);
        Engine.Frames(60);
        Press(KeyCode.C);
        Walk(0, -1f, () => kuku.position.x < -10f);
        Engine.Frames(50);
        Assert.True(enemy.isDead);
        Assert.Null(Pool.GetPool("Bomb").GetOldest()); // exploded, back in its pool
    }

    // Of a group of power-ups one is real: once it is taken the fakes vanish.
    [Fact]
    public void OnceTheRealPowerUpOfAGroupIsTakenTheFakesVanish()
    {
        Engine.Reset();
        GameManager manager = Launch();
        Play(manager, PlayMode.COOP, 1);
        GameObject root = BaseLevel.current.gameObject;
        PowerUpGroup group = Node("Group", root).AddComponent<PowerUpGroup>();
        group.powerUps = new[] { PowerUp(root, 6f, PowerUpType.BOMB), PowerUp(root, 8f, PowerUpType.BOMB), PowerUp(root, 10f, PowerUpType.BOMB) };
        Engine.Frame();
        PowerUp real = System.Array.Find(group.powerUps, p => !p.fake);

        Place(0, real.transform.position.x);
        Engine.Frames(20);
        Assert.Equal(PowerUpType.BOMB, Avatar(0).player.powerUp);
        foreach (PowerUp powerUp in group.powerUps)
            Assert.False(powerUp.gameObject.activeSelf);
    }

    // After the count-down, a death match HUD shows the player's lives, flower gauge and power-up as they change
    // (a death with lives left costs half the gauge, not the power-up).
    [Fact]
    public void TheHudFollowsLivesGaugeAndPowerUpAfterTheCountDown()
    {
        Engine.Reset();
        GameManager manager = Launch();
        manager.initialNbLife = 2;
        Play(manager, PlayMode.DEATH_MATCH, 1, 2);
        Assert.True(Hud<Animator>("HudCountDown").GetCurrentAnimatorStateInfo(0).IsName("CountDown"));
        TextMeshProUGUI lives = Hud<TextMeshProUGUI>("VersusHud/PlayerHud1/Opened/LifeNum");
        Image gauge = Hud<Image>("VersusHud/PlayerHud1/Opened/PowerGauge");
        Image slot = Hud<Image>("VersusHud/PlayerHud1/Opened/PowerUpScale/PowerUp");
        Assert.Equal(("2", 0f, false), (lives.text, gauge.fillAmount, slot.enabled));

        GameObject root = BaseLevel.current.gameObject;
        Place(0, -2f);
        PowerUp(root, -2f, PowerUpType.MISSILE);
        Engine.Frames(5);
        Assert.Equal(("2", 0.1f, true), (lives.text, gauge.fillAmount, slot.enabled));

        Trap(-10f);
        Place(0, -10f);
        Engine.Frames(80);
        Assert.Equal(("1", 0f, true), (lives.text, gauge.fillAmount, slot.enabled));
        Press(KeyCode.C);
        Engine.Frame();
        Assert.False(slot.enabled);
    }

    // A trap on the floor at x, killing who walks into it
    static void Trap(float x)
    {
        GameObject trap = Node("Trap", BaseLevel.current.gameObject, x, 1f);
        Box(trap, 1f, 1f, "Default", null, true);
        trap.AddComponent<Trap>();
    }

    static void Until(System.Func<bool> done)
    {
        for (int i = 0; i < 500 && !done(); i++)
            Engine.Frame();
        Assert.True(done());
    }

    // When the time shown by the HUD runs out (each player's HUD counting its flowers), the players with the most flowers win together; then "VersusEnd".
    [Fact]
    public void TimeAttackScoresFlowersWhenTheTimeRunsOut_TiesWinTogether()
    {
        Engine.Reset();
        GameManager manager = Launch();
        manager.playDuration = 2f;
        Play(manager, PlayMode.TIME_ATTACK, 1, 2, 3);
        HudCountDown.instance.ShowTimer(); // the count-down clip's last event
        Place(0, -2f);
        Place(1, 2f);
        Place(2, 6f);
        Engine.Frames(5);
        Assert.Equal("<mspace=2.5em>00:02</mspace>", Hud<TextMeshProUGUI>("Timer/Text").text);
        Assert.Equal("1", Hud<TextMeshProUGUI>("VersusHud/PlayerHud1/Opened/LifeNum").text); // its flowers

        Until(() => SceneManager.GetActiveScene().name == "VersusEnd");
        Assert.Equal((1, true), (manager.GetPlayer(0).score, manager.GetPlayer(0).isWinner));
        Assert.Equal((1, true), (manager.GetPlayer(1).score, manager.GetPlayer(1).isWinner));
        Assert.Equal((0, false), (manager.GetPlayer(2).score, manager.GetPlayer(2).isWinner));
        Assert.True(Achieved("ACH_VERSUS"));
    }

    // Each player spends its own lives; one with none left stays dead; the last one standing wins.
    [Fact]
    public void DeathMatchLastOneStandingWins()
    {
        Engine.Reset();
        GameManager manager = Launch();
        manager.initialNbLife = 1;
        Play(manager, PlayMode.DEATH_MATCH, 1, 2);
        Trap(-10f);
        Place(0, -10f);
        Engine.Frames(60);
        Assert.Equal((0, 1), (manager.GetPlayer(0).nbLife, manager.GetPlayer(1).nbLife));
        Assert.True(Avatar(0).gameObject.activeSelf);

        Engine.Frames(100); // out of the mercy time
        Place(0, -10f);
        Engine.Frames(60);
        Assert.True(manager.GetPlayer(0).isDead);
        Assert.False(Avatar(0).gameObject.activeSelf);

        Until(() => SceneManager.GetActiveScene().name == "VersusEnd");
        Assert.Equal((false, true), (manager.GetPlayer(0).isWinner, manager.GetPlayer(1).isWinner));
        Assert.True(Achieved("ACH_VERSUS"));
    }

    // A versus arena puts power-ups from their pool on its spawn points, never more than its maximum at once.
    [Fact]
    public void TheArenaSpawnsPowerUpsUpToItsMaximum()
    {
        Engine.Reset();
        GameManager manager = Launch();
        VersusLevel level = (VersusLevel)Play(manager, PlayMode.DEATH_MATCH, 1, 2);
        level.maxPowerUp = 1;
        level.powerUpSpawnMinTime = level.powerUpSpawnMaxTime = 0.2f;
        Pool pool = Pool.GetPool("PowerUp");
        Engine.Frames(50);
        Assert.Equal(1, pool.nb - pool.GetNbAvailable());

        Place(0, pool.GetOldest().transform.position.x);
        Engine.Frames(50);
        Assert.NotEqual(PowerUpType.NONE, manager.GetPlayer(0).powerUp);
        Assert.Equal(1, pool.nb - pool.GetNbAvailable());
        Assert.Contains(pool.GetOldest().transform.position.x, new[] { -6f, 6f });
    }

    // Losing the focus, or the Steam overlay, stops the game's time; the overlay also pauses the sound.
    [Fact]
    public void FocusLossOrTheSteamOverlayPauseTheGame()
    {
        Engine.Reset();
        GameManager manager = Launch();
        Play(manager, PlayMode.COOP, 1);
        Avatar kuku = Place(0, -4f);
        Engine.Broadcast("OnApplicationFocus", false);
        Walk(0, 1f, () => false);
        Assert.Equal((0f, -4f), (Time.timeScale, kuku.position.x));

        Engine.Broadcast("OnApplicationFocus", true);
        Steamworks.SteamUtils.SetOverlayActive(true);
        Walk(0, 1f, () => false);
        Assert.Equal((0f, true), (Time.timeScale, AudioListener.pause));
        Assert.True(kuku.position.x < -3.9f);

        Steamworks.SteamUtils.SetOverlayActive(false);
        Walk(0, 1f, () => kuku.position.x > -3f);
        Assert.Equal((1f, false), (Time.timeScale, AudioListener.pause));
    }

    // The title (TitleKit's), arenas filled as they load, the versus menu's Start: its character select shown. With
    // music, the menus are given theirs and the main menu shown again to play its own.
    static Title VersusCharaSelect(bool music = false)
    {
        Title t = TitleKit.Boot();
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name == "Game" || scene.name.StartsWith("Level_"))
                Fill(scene.name);
        };
        if (music)
        {
            t.main.musics.menuLoop = AudioClip.Create("Title", 44100, 1, 44100, false);
            t.main.musics.charaSelectLoop = AudioClip.Create("CharaSelect", 44100, 1, 44100, false);
            TitleKit.Open(t, "MainMenu/Parameters", t.parameters);
            TitleKit.Press(KeyCode.Backspace);
            TitleKit.Until(() => t.main.state == UIState.SHOWN);
        }
        TitleKit.Open(t, "MainMenu/Versus", t.versus);
        TitleKit.Open(t, "VersusMenu/Start", t.chara);
        return t;
    }

    // Each controller's START opens a slot, its SUBMIT validates the character offered; the first START then starts
    static void JoinAndStart(params int[] controllers)
    {
        foreach (int c in controllers)
            TitleKit.Press(c == 0 ? KeyCode.Return : KeyCode.Joystick1Button7 + (c - 1) * 20);
        foreach (int c in controllers)
            TitleKit.Press(c == 0 ? KeyCode.Return : KeyCode.Joystick1Button0 + (c - 1) * 20);
        TitleKit.Press(KeyCode.Return);
        TitleKit.Until(() => BaseLevel.current != null && BaseLevel.current.playing);
    }

    // Three players join the versus character select, each with its own character, and play a random arena.
    [Fact]
    public void ThreePlayersJoinTheVersusCharacterSelectAndPlayARandomArena()
    {
        Engine.Reset();
        VersusCharaSelect();
        JoinAndStart(0, 1, 2);

        GameManager manager = GameManager.instance;
        Assert.Equal(manager.levels[manager.firstLevel].scene.name, SceneManager.GetActiveScene().name);
        Assert.IsType<TimeAttackLevel>(BaseLevel.current);
        for (int i = 0; i < 3; i++)
            Assert.Equal((i, i + 1, true), (manager.GetPlayer(i).controller, manager.GetPlayer(i).character, Avatar(i).gameObject.activeSelf));
    }

    // The character select's music crossfades from the title's; the arena's music then takes over, fades out
    // and comes back.
    [Fact]
    public void MusicCrossfadesFromTheTitleToTheCharacterSelectThenTheArenaTakesOver()
    {
        Engine.Reset();
        Title t = VersusCharaSelect(true);
        MusicManager music = MusicManager.instance;
        AudioMixer mixer = music.snapshot1.audioMixer;
        Assert.Equal((music.snapshot2, MenuSoundManager.instance.fadeTime), (mixer.currentSnapshot, mixer.transitionTime));
        Assert.Equal((t.main.musics.menuLoop, true), (music.loopSource1.clip, music.loopSource1.isPlaying));
        Assert.Equal((t.main.musics.charaSelectLoop, true), (music.loopSource2.clip, music.loopSource2.isPlaying));
        Engine.Frames(60);
        Assert.False(music.loopSource1.isPlaying);

        JoinAndStart(0, 1);
        Assert.Equal((music.snapshot1, 0f), (mixer.currentSnapshot, mixer.transitionTime));
        Assert.Equal((BaseLevel.current.loop, true), (music.loopSource1.clip, music.loopSource1.isPlaying));
        Assert.False(music.loopSource2.isPlaying);

        // stopped by a fade, it plays again, the same track too
        music.Stop(1f);
        Engine.Frames(60);
        Assert.False(music.loopSource1.isPlaying);
        music.Play(null, BaseLevel.current.loop, 0f);
        Assert.Equal((music.snapshot1, true), (mixer.currentSnapshot, music.loopSource1.isPlaying));
    }
}
