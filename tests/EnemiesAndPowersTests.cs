/*
 * Tests enemy movement, ghosts, the bonus and boss levels, and each character's super power on
 * small staged levels. Each test calls Engine.Reset, builds its level through Floors, BossFight or
 * Stage with a character type, then steps frames and presses keys before checking positions,
 * states and achievements. Enemies are switched on only once they are placed. UsePower, shared by
 * the power tests, fills the gauge and waits out the cut-in.
 */
using UnityEngine;
using Xunit;
using static SceneKit;

[Collection("Engine")]
public class EnemiesAndPowersTests
{
    // Two floors joined by a ladder at x 1.5: the lower one (top 0) walled at x -4.5 and 4.5, the upper one
    // (top 4) from x 0 to 6, where the players of the characters start (x 4.5)
    static GameObject Floors(params int[] characters)
    {
        return Stage(() =>
        {
            // The start height 4.81 is the upper floor's top of 4 plus the 0.81 at which these
            // tests stand characters on a top of 0.
            GameObject root = Level<Level>(4.5f, 4.81f).gameObject;
            Block(root, -4.5f, 0.5f);
            Block(root, -4.5f, 1.5f);
            Block(root, 4.5f, 0.5f);
            Block(root, 4.5f, 1.5f);
            // Read as centre x 3, height 3.5 and width 6, this gives the upper floor described
            // above: 3 ± 3 spans x 0 to 6, and 3.5 + 0.5 is its top of 4.
            Floor(root, 3f, 3.5f, 6f);
            Ladder(root, 1.5f, 0f, 4f);
        }, characters);
    }

    [Fact]
    public void AnEnemyOfEachMoveFamilyWalksAndTurnsAtAWall()
    {
        Engine.Reset();
        GameObject root = Floors();
        Character[] enemies =
        {
            Enemy<DieOnHitTrait, CycleMoveTrait>(root, 2.5f, 0.81f).GetComponent<Character>(),
            Enemy<DieOnHitTrait, RandomMoveTrait>(root, 2.5f, 0.81f).GetComponent<Character>(),
            Enemy<DieOnHitTrait, FollowMoveTrait>(root, 2.5f, 0.81f).GetComponent<Character>(),
            Enemy<BonusTrait>(root, 2.5f, 0.81f).GetComponent<Character>(),
        };
        foreach (Character enemy in enemies)
            enemy.gameObject.SetActive(true);

        Engine.Frames(30);

        foreach (Character enemy in enemies)
        {
            // After 30 frames every enemy must face direction false, still be on the lower floor
            // and be left of 3.5; the name in each message tells which enemy failed.
            Assert.False(enemy.direction);
            Assert.True(enemy.position.x < 3.5f, enemy.name);
            Assert.True(enemy.isOnGround, enemy.name);
        }
    }

    [Fact]
    public void AFollowerClimbsUpAndDownAfterThePlayer_ARunnerClimbsAwayFromIt()
    {
        Engine.Reset();
        GameObject root = Floors(1);
        Block(root, 5.5f, 4.5f);
        Avatar kuku = Avatar(0);
        Character follower = Enemy<DieOnHitTrait, FollowMoveTrait>(root, -2f, 0.81f).GetComponent<Character>();
        follower.gameObject.SetActive(true);

        // Starting on the lower floor at x -2, the follower has 150 frames to reach the ladder at
        // x 1.5 and climb to the player's floor at 4.81.
        Engine.Frames(150);
        Assert.Equal(4.81f, follower.position.y, 1);

        // Moving the player down to x -3 on the lower floor should bring the follower back down,
        // while the runner placed at x 0 climbs away to the upper floor.
        kuku.position = new Vector2(-3f, 0.81f);
        GameObject runner = Enemy<BonusTrait>(root, 0f, 0.81f);
        runner.SetActive(true);
        bool climbedDown = false;
        for (int i = 0; i < 200; ++i)
        {
            Engine.Frame();
            // The ladder-down state lasts only part of the descent, so it is collected on every
            // frame instead of being checked at the end.
            climbedDown |= follower.currentState is LadderDownState;
        }
        Assert.True(climbedDown);
        Assert.Equal(0.81f, follower.position.y, 1);
        Assert.Equal(4.81f, runner.transform.position.y, 1);
    }

    // A run-away enemy that lands (here as it appears, facing the player) turns its back on the closest player.
    [Fact]
    public void ARunnerTurnsItsBackOnThePlayerWhenItLands()
    {
        Engine.Reset();
        Stage<Kuku>(1, out GameObject root);
        // Placed at x 3 with direction false, the runner must end with direction true and beyond x
        // 4, having moved away from the side it faced.
        Character runner = Activate(Enemy<BonusTrait>(root, 3f, 0.81f, direction: false));

        Engine.Frames(50);
        Assert.True(runner.direction);
        Assert.True(runner.position.x > 4f);
    }

    // A ghost that was hit reappears in its area, out of the players' reach: below or above the player where its
    // area runs past him, and only once he has left when he covers it all
    [Fact]
    public void AGhostHitReappearsInItsAreaAwayFromThePlayer()
    {
        Engine.Reset();
        Kuku kuku = Stage<Kuku>(1, out GameObject root);
        GhostHitTrait below = Ghost(root, -9f, 2f);
        GhostHitTrait above = Ghost(root, 0f, 10f);
        GhostHitTrait covered = Ghost(root, 0f, 2f);

        Press(KeyCode.X);
        Engine.Frames(20);
        // The bounds -2.19 and 3.81 are the player's height of 0.81 minus 3 and plus 3, so these
        // two ghosts must reappear at least 3 units below or above him.
        Assert.InRange(below.transform.position.y, -9f, -2.19f);
        Assert.InRange(above.transform.position.y, 3.81f, 10f);
        // The third ghost's area, y 0 to 2, lies wholly inside that band around 0.81, so it stays
        // hidden, with its collider off, while the player stands there.
        Assert.False(covered.GetComponent<Collider2D>().enabled);

        // At x 8 the player is clear of the area's x -1 to 1.
        kuku.position = new Vector2(8f, 0.81f);
        Engine.Frames(10);
        Assert.True(covered.GetComponent<Collider2D>().enabled);
        Assert.InRange(covered.transform.position.y, 0f, 2f);
    }

    // A floating ghost in front of the player, that appears between x -1 and 1, from yMin to yMax
    static GhostHitTrait Ghost(GameObject root, float yMin, float yMax)
    {
        GameObject go = Enemy<GhostHitTrait, CycleMoveTrait>(root, 0.9f, 0.81f, 0f);
        go.GetComponent<CycleMoveTrait>().gravity = 0f;
        Node("DamageZone", go);
        GhostHitTrait ghost = go.GetComponent<GhostHitTrait>();
        // These times make the whole disappear, hide and reappear cycle 0.4 seconds (0.1 + 0.2 +
        // 0.1).
        ghost.appearTime = ghost.disappearTime = 0.1f;
        ghost.hiddenTime = 0.2f;
        ghost.appearAreaCoopMin = new Vector2(-1f, yMin);
        ghost.appearAreaCoopMax = new Vector2(1f, yMax);
        Activate(go);
        return ghost;
    }

    [Fact]
    public void DestroyingTheBonusEnemiesWinsTheBonusLevel()
    {
        Engine.Reset();
        GameObject bonus = null;
        Stage(() =>
        {
            BonusLevel level = Level<BonusLevel>();
            level.time = 30f;
            bonus = Enemy<BonusTrait>(level.gameObject, 0.9f, 0.81f, 0f);
            // It is the only object tagged Bonus here, so destroying it alone must win the level.
            bonus.tag = "Bonus";
            bonus.SetActive(true);
        }, 1);
        Engine.Frames(3);

        Press(KeyCode.X);
        Engine.Frames(20);

        Assert.False(bonus.activeSelf);
        Assert.True(Achieved("ACH_PARFAIT"));
    }

    // The boss level for the players of the characters (Anis comes with Praline, Réglisse with Vanille)
    static BossLevel BossFight(float vulnerableTime, params int[] characters)
    {
        // BossLevel.Reset is a static call, made before staging so that each fight begins from its
        // reset state.
        BossLevel.Reset();
        Stage(() => Level<BossLevel>(set: boss =>
        {
            GameObject root = boss.gameObject;
            root.AddComponent<AudioSource>();
            boss.parameters = ScriptableObject.CreateInstance<BossParameters>();
            boss.parameters.nbLife = 1;
            boss.parameters.vulnerableTime = vulnerableTime;
            boss.spawnAnis = boss.spawnReglisse = Node("Spawn", root, 0.9f, 0.81f).transform;
            boss.spawnPrefab = "Poupoune";
            // Both bosses are built, and the characters staged decide which one a test fights:
            // character 2 alone fights level.reglisse, and 2 with 1 fights level.anis.
            boss.anis = Boss<BossCannelle>(root);
            boss.reglisse = Boss<BossReglisse>(root);
        }), characters);
        Engine.Frames(3);
        return (BossLevel)BaseLevel.current;
    }

    [Fact]
    public void TheBossMadeVulnerableByTheFlowersIsKilled()
    {
        Engine.Reset();
        BossLevel level = BossFight(10f, 2);

        Press(KeyCode.X);
        Engine.Frames(20);
        Assert.False(level.reglisse.isDead);

        // Claiming the flower opens the 10 second vulnerable window; two frames later the same
        // strike kills Réglisse, and the 200 frames also cover its death.
        level.flowers[0].Claim(2);
        Engine.Frames(2);
        Press(KeyCode.X);
        Engine.Frames(200);

        Assert.True(level.reglisse.isDead);
        Assert.False(level.reglisse.gameObject.activeSelf);
        Assert.True(Achieved("ACH_DEFI"));
    }

    // Killed by the power, the boss is not killed again by a strike during its death
    [Fact]
    public void TheBossKilledByThePowerIsNotKilledAgain()
    {
        Engine.Reset();
        BossLevel level = BossFight(10f, 2);
        // A 1 second death keeps the boss active right after the power, so the strike checked
        // below lands during its death.
        level.reglisse.deathDuration = 1f;
        level.flowers[0].Claim(2);
        Engine.Frames(2);

        UsePower(Avatar(0));
        Assert.True(level.reglisse.isDead);
        Assert.True(level.reglisse.gameObject.activeSelf);
        Assert.Null(Attack.Hurt(AttackType.PLAYER, level.reglisse.transform.Find("Body").gameObject, Avatar(0).gameObject));
    }

    // Its time up, Anis falls out of play; stunned by the power meanwhile, it goes on disappearing once the power ends
    [Fact]
    public void ABossStunnedAsItDisappearsGoesOnDisappearing()
    {
        Engine.Reset();
        BossLevel level = BossFight(0.3f, 2, 1);
        level.flowers[0].Claim(1);
        Engine.Frames(2);
        // Lifted to y 20, Anis is still in the air 20 frames later, while its 0.3 second
        // vulnerable time runs.
        level.anis.position = new Vector2(5f, 20f);
        Engine.Frames(20);
        Assert.False(level.anis.isOnGround);

        UsePower(Avatar(0));
        // The loop stops at the first frame Anis is inactive, or after 200 frames, so the check
        // fails only if it never disappears.
        for (int i = 0; i < 200 && level.anis.gameObject.activeSelf; i++)
            Engine.Frame();
        Assert.False(level.anis.gameObject.activeSelf);
    }

    static T Boss<T>(GameObject root) where T : Boss
    {
        GameObject go = Character(root, typeof(T).Name, 0f, 0f);
        Node("PowerDamageZone", go);
        MainScene.AddSound(go, "VulnerableSound");
        MainScene.AddSound(go, "DeathSound");
        T boss = go.AddComponent<T>();
        // Strong gravity, a capped fall speed and 0.1 second death and disappear durations keep
        // each boss's moves within the frames the tests wait.
        boss.gravity = 40f;
        boss.maxFallVelocity = 15f;
        boss.deathDuration = boss.disappearDuration = 0.1f;
        return boss;
    }

    // The gauge full, SUPERPOWER pressed: the cut-in plays, then the power
    static void UsePower(Avatar avatar)
    {
        // Setting the gauge to one flower and then giving one flower fills it, so pressing V
        // starts the power at once.
        avatar.player.SetNbFlowerForSuperPower(1);
        avatar.player.GiveFlowerForSuperPower();
        Press(KeyCode.V);
        Assert.True(avatar.isUsingSuperPower);
        // The power first plays as a cut-in that holds TimeManager in cinematic mode, and the
        // cut-in is over within 10 frames.
        Assert.True(TimeManager.instance.cinematic);
        Engine.Frames(10);
        Assert.False(TimeManager.instance.cinematic);
    }

    [Fact]
    public void KukuPowerKillsWhatItTouchesForItsDuration()
    {
        Engine.Reset();
        Kuku kuku = Stage<Kuku>(1, out GameObject root);
        kuku.powerDuration = 0.5f;
        Character enemy = Activate(Enemy<DieOnHitTrait, CycleMoveTrait>(root, 1f, 0.81f, 0f));

        UsePower(kuku);
        Assert.True(enemy.isDead);

        Engine.Frames(30);
        Assert.False(kuku.isUsingSuperPower);
        Assert.False(kuku.transform.Find("PowerDamageZone").gameObject.activeSelf);
    }

    [Fact]
    public void CuicuiPowerKillsOrStunsEveryEnemyUntilItEnds()
    {
        Engine.Reset();
        Cuicui cuicui = Stage<Cuicui>(2, out GameObject root);
        cuicui.superPowerDuration = 0.5f;
        Character dies = Activate(Enemy<DieOnHitTrait, CycleMoveTrait>(root, 5f, 0.81f, 0f));
        Character stuns = Activate(Enemy<ParalizeOnHitTrait, CycleMoveTrait>(root, -5f, 0.81f, 0f));
        // The walking state is kept so the test can check that the stun replaces it and that the
        // same state object returns once the power ends.
        StateMachine.State walking = stuns.currentState;

        UsePower(cuicui);
        Assert.True(dies.isDead);
        Assert.NotSame(walking, stuns.currentState);
        // While the power runs, CuicuiPower.instance carries the id of the Cuicui using it; once
        // it ends, the id is -1.
        Assert.Equal(cuicui.id, CuicuiPower.instance.id);

        Engine.Frames(30);
        Assert.Equal(-1, CuicuiPower.instance.id);
        Assert.False(cuicui.isUsingSuperPower);
        Assert.Same(walking, stuns.currentState);
    }

    [Fact]
    public void ReglissePowerKillsWhatItTouchesForItsDuration()
    {
        Engine.Reset();
        Reglisse reglisse = Stage<Reglisse>(3, out GameObject root);
        reglisse.powerDuration = 0.5f;
        Character enemy = Activate(Enemy<DieOnHitTrait, CycleMoveTrait>(root, 1f, 0.81f, 0f));

        UsePower(reglisse);
        Assert.True(enemy.isDead);

        Engine.Frames(30);
        Assert.False(reglisse.isUsingSuperPower);
        Assert.False(reglisse.transform.Find("PowerDamageZone").gameObject.activeSelf);
    }

    [Fact]
    public void JackFliesKillingWhatHeTouches_ThenRespawns()
    {
        Engine.Reset();
        Jack jack = Stage<Jack>(4, out GameObject root);
        jack.powerDuration = 0.5f;
        // With velocity 5, holding UpArrow for 10 frames must lift Jack above y 1.5 from his start
        // at 0.81.
        jack.powerVelocity = 5f;
        Character enemy = Activate(Enemy<DieOnHitTrait, CycleMoveTrait>(root, 1f, 0.81f, 0f));

        UsePower(jack);
        Assert.True(enemy.isDead);
        Press(KeyCode.UpArrow, 10);
        Assert.True(jack.position.y > 1.5f);

        // then GameManager puts him back at his spawn
        Engine.Frames(30);
        Assert.False(jack.isUsingSuperPower);
        Assert.True(jack.gameObject.activeSelf);
        Assert.Equal(0.81f, jack.position.y, 1);
    }
}
