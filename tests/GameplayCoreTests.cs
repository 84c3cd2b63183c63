/*
 * Checks the state machine, the actors, pooling, the avatar's moves and the attack rules, driving
 * the engine a frame at a time after an Engine.Reset at the start of every test. Scripted and
 * Scenario are logging states: whatever the machine calls on them lands in one shared string list,
 * which the tests compare with the expected order of enter, step, interrupt and exit. The gameplay
 * tests build their scenes through SceneKit's helpers, press keys, then read the flags and
 * positions that result. Tests in the same xUnit collection never run in parallel, so the engine
 * they share is never driven by two tests at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static SceneKit;

[Collection("Engine")]
public class GameplayCoreTests
{
    // A state that answers its Step from a script and logs what the machine does to it
    class Scripted : StateMachine.State
    {
        /// <summary>
        /// Answers of the successive Steps, oldest first; a null answer empties the machine, as the
        /// first test shows.
        /// </summary>
        public readonly Queue<StateMachine.State> answers = new Queue<StateMachine.State>();
        readonly string _name;
        readonly List<string> _log;

        public Scripted(string name, List<string> log) { _name = name; _log = log; }

        public override void OnEnter() { _log.Add(_name + ".enter"); }
        public override void OnExit() { _log.Add(_name + ".exit"); }
        public override void OnInterrupt() { _log.Add(_name + ".interrupt"); }
        public override StateMachine.State Step()
        {
            _log.Add(_name + ".step");
            // Once the queue is empty the state answers itself, so the machine keeps it.
            return answers.Count > 0 ? answers.Dequeue() : this;
        }
    }

    /// <summary>
    /// Its coroutine's yields are its Step answers: yielding this stays, yielding next leaves for
    /// it, and the line after the second yield is never logged because a coroutine that was left is
    /// not resumed.
    /// </summary>
    class Scenario : StateMachine.CoroutineState
    {
        public StateMachine.State next;
        readonly List<string> _log;

        public Scenario(List<string> log) { _log = log; }

        public override IEnumerator Coroutine()
        {
            _log.Add("first");
            yield return this;
            _log.Add("second");
            yield return next;
            _log.Add("never");
        }
    }

    [Fact]
    public void StateMachine_StepStaysMovesWithoutInterruptAndStops()
    {
        Engine.Reset();
        var log = new List<string>();
        var a = new Scripted("A", log);
        var b = new Scripted("B", log);
        var machine = new StateMachine();

        // Setting a state from outside enters it at once, logging A.enter before any Step.
        machine.SetState(a);
        a.answers.Enqueue(a);
        a.answers.Enqueue(b);
        // The first Step gets A back, so A stays; the second gets B, so A exits and B enters and
        // steps within the same call, with no interrupt on either.
        machine.Step();
        machine.Step();
        Assert.Same(b, machine.GetState());

        // B's null answer exits it and empties the machine; the following Step finds no state and
        // logs nothing, hence only two B.step entries.
        b.answers.Enqueue(null);
        machine.Step();
        machine.Step();

        // one Step follows the transitions until a state stays (B steps in the same call as A leaves)
        Assert.Equal(new[] { "A.enter", "A.step", "A.step", "A.exit", "B.enter", "B.step", "B.step", "B.exit" }, log);
        Assert.Null(machine.GetState());
    }

    [Fact]
    public void StateMachine_OutsideChangeInterruptsExitsThenEnters_SameStateDoesNothing()
    {
        Engine.Reset();
        var log = new List<string>();
        var a = new Scripted("A", log);
        var b = new Scripted("B", log);
        var machine = new StateMachine();

        machine.SetState(a);
        // Setting the current state again logs nothing; each real change interrupts and exits the
        // old state before entering the new one, and null only interrupts and exits.
        machine.SetState(a);
        machine.SetState(b);
        machine.SetState(null);

        Assert.Equal(new[] { "A.enter", "A.interrupt", "A.exit", "B.enter", "B.interrupt", "B.exit" }, log);
    }

    [Fact]
    public void CoroutineState_RunsInStep_WaitsOnThis_LeavesForAnother_EndStops()
    {
        Engine.Reset();
        var log = new List<string>();
        var other = new Scripted("other", log);
        var scenario = new Scenario(log) { next = other };
        var machine = new StateMachine();

        // Entering a coroutine state logs nothing, since its coroutine runs only inside Step.
        machine.SetState(scenario);
        Assert.Empty(log);
        // Runs up to yield this: logs first and stays.
        machine.Step();
        Assert.Same(scenario, machine.GetState());
        // Resumes, logs second and yields other, which enters and steps during that same Step.
        machine.Step();
        Assert.Same(other, machine.GetState());

        // coming back starts the coroutine over: the one left is never resumed
        machine.SetState(scenario);
        machine.Step();
        Assert.Equal(new[] { "first", "second", "other.enter", "other.step", "other.interrupt", "other.exit", "first" }, log);

        // The restarted coroutine is waiting on its first yield, so this Step logs second and the
        // null it now yields stops the machine.
        scenario.next = null;
        machine.Step();
        Assert.Null(machine.GetState());
    }

    [Fact]
    public void Actor_StepsItsStateEachFixedStep_PlaysTheAnimatorState_ComesBackAlive()
    {
        Engine.Reset();
        var log = new List<string>();
        GameObject go = Node("Trap");
        go.AddComponent<Animator>();
        Trap trap = go.AddComponent<Trap>();
        // Assigning currentState is enough: over three frames the state is entered once, then
        // stepped once per frame.
        trap.currentState = new Scripted("S", log);

        Engine.Frames(3);
        Assert.Equal(new[] { "S.enter", "S.step", "S.step", "S.step" }, log);

        // a won level makes the trap die and play its "Death" animation on the next Update
        trap.OnLevelWon();
        // The death shows only after a frame has run, both in isDead and in the animator's current
        // state.
        Engine.Frame();
        Assert.True(trap.isDead);
        Assert.True(go.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Death"));

        // Deactivating then reactivating the object brings the trap back alive on the next frame.
        go.SetActive(false);
        go.SetActive(true);
        Engine.Frame();
        Assert.False(trap.isDead);
    }

    // The pool lives in the game scene, the actor moved into the level's (as Snow and SpawnerTrait do): the level's
    // listeners are reached in every scene
    [Fact]
    public void LevelHalt_SendsThePooledActorsItHoldsBackToTheirPool()
    {
        Engine.Reset();
        UnityEngine.SceneManagement.SceneManager.SetBuildScenes("Main", "Game", "Level_Test");
        Load("Game");
        GameObject poolGo = Node("Pool");
        // The pool's object stays inactive while it is set up, so Unity defers Pool's Awake until
        // prefab and nb are in place.
        poolGo.SetActive(false);
        // The prefab is a child of the inactive pool object, so it stays inactive itself.
        GameObject flake = Node("SnowFlake", poolGo);
        flake.AddComponent<Rigidbody2D>();
        flake.AddComponent<SnowFlake>();
        Pool pool = poolGo.AddComponent<Pool>();
        pool.prefab = flake;
        pool.nb = 1;
        poolGo.SetActive(true);

        Load("Level_Test");
        Level level = Level<Level>();
        level.gameObject.SetActive(true); // as PreKick does
        // The taken instance is moved under the level, keeping its local coordinates since
        // SetParent gets false.
        GameObject taken = pool.Get();
        taken.transform.SetParent(level.transform, false);
        taken.SetActive(true);
        Engine.Frame();

        // Halt must give the instance back to the pool: parented again under the pool object and
        // deactivated.
        level.Halt();

        Assert.Same(poolGo.transform, taken.transform.parent);
        Assert.False(taken.activeSelf);
    }

    [Fact]
    public void AvatarStandsWalksClimbsALadderAndTakesADoor()
    {
        Engine.Reset();
        Kuku kuku = Stage<Kuku>(1, out GameObject root, -1.5f);
        Floor(root, 3f, 3.5f, 6f);
        Ladder(root, 2.5f, 0f, 4f);
        GameObject door = Node("Door", root, 5.5f, 5f);
        Box(door, 1f, 2f, "Ladder", "Door", true);
        door.AddComponent<Door>().destination = Node("Destination", root, -4.5f, 2.61f);
        // Ten frames let Kuku land on the floor; its y is compared to one decimal place, about
        // 0.81.
        Engine.Frames(10);

        Assert.True(kuku.isOnGround);
        Assert.Equal(0.81f, kuku.position.y, 1);

        // After walking right Kuku faces right (direction true) and has moved past x -1.
        Press(KeyCode.RightArrow, 10);
        Assert.True(kuku.direction);
        Assert.True(kuku.position.x > -1f);

        // Put at the ladder's x; sixty frames of UpArrow climb to its top, where Kuku leaves the
        // ladder and stands at about 4.81.
        kuku.position = new Vector2(2.5f, kuku.position.y);
        Engine.Frames(2);
        Press(KeyCode.UpArrow, 60);
        Engine.Frames(5);
        Assert.False(kuku.isOnLadder);
        Assert.True(kuku.isOnGround);
        Assert.Equal(4.81f, kuku.position.y, 1);

        // Put at the door's x; Space takes the door and moves Kuku to the destination's x of -4.5.
        kuku.position = new Vector2(5.5f, kuku.position.y);
        Engine.Frames(2);
        Press(KeyCode.Space);
        Engine.Frame();
        Assert.Equal(-4.5f, kuku.position.x, 1);
    }

    [Fact]
    public void TheStrikeKillsOrStunsAsTheEnemyTraitsSay()
    {
        Engine.Reset();
        Kuku kuku = Stage<Kuku>(1, out GameObject root);
        // One enemy stands on each side of Kuku, 0.9 to the right and to the left.
        Character dies = Activate(Enemy<DieOnHitTrait, CycleMoveTrait>(root, 0.9f, 0.81f, 0f));
        Character stuns = Enemy<ParalizeOnHitTrait, CycleMoveTrait>(root, -0.9f, 0.81f, 0f).GetComponent<Character>();
        // The recovery time is set before the enemy is activated.
        stuns.GetComponent<ParalizeOnHitTrait>().stunRecoveryTime = 0.5f;
        Activate(stuns.gameObject);
        // The walking state is kept so the stun can be seen replacing it and then giving way back
        // to it.
        StateMachine.State walking = stuns.currentState;

        Press(KeyCode.X);
        Engine.Frames(2);
        Assert.True(dies.isDead);

        // Facing left, the next strike reaches the enemy that stuns instead of dying.
        kuku.direction = false;
        Engine.Frames(15);
        Press(KeyCode.X);
        Engine.Frames(2);
        Assert.False(stuns.isDead);
        Assert.NotSame(walking, stuns.currentState);

        // Thirty more frames outlast the 0.5 recovery: the same walking state is back, and the
        // killed enemy has been deactivated by then.
        Engine.Frames(30);
        Assert.Same(walking, stuns.currentState);
        Assert.False(dies.gameObject.activeSelf);
    }

    [Fact]
    public void ATrapKillsTheAvatarThatWalksIntoIt()
    {
        Engine.Reset();
        Kuku kuku = Stage<Kuku>(1, out GameObject root);
        // The trap's box stands on Kuku's right, so thirty frames of walking right reach it.
        GameObject trap = Node("Trap", root, 2f, 1f);
        Box(trap, 1f, 1f, "Default", null, true);
        trap.AddComponent<Trap>();
        Engine.Frames(3);

        Press(KeyCode.RightArrow, 30);

        Assert.True(kuku.isDead);
    }

    [Fact]
    public void Hurt_NothingHurtable_TheAttackerItself_DeadOrUntargetable_GiveNull()
    {
        Engine.Reset();
        Kuku kuku = Stage<Kuku>(1, out GameObject root);
        // A floor far below the stage serves as a target that has nothing to hurt.
        GameObject floor = Floor(root, 0f, -5f, 1f);
        Character enemy = Activate(Enemy<DieOnHitTrait, CycleMoveTrait>(root, 3f, 0.81f));
        GameObject body = enemy.transform.Find("Body").gameObject;

        // A null answer for each case: a target with nothing hurtable, the attacker as its own
        // target, and an enemy hit by an enemy missile, which it cannot be targeted by.
        Assert.Null(Attack.Hurt(AttackType.PLAYER, floor, kuku.gameObject));
        Assert.Null(Attack.Hurt(AttackType.PLAYER, body, enemy.gameObject));
        Assert.Null(Attack.Hurt(AttackType.ENEMY_MISSILE, body, kuku.gameObject));
        Assert.False(enemy.isDead);

        // Once the target is dead, even a player's attack gives null.
        enemy.SetDead();
        Assert.Null(Attack.Hurt(AttackType.PLAYER, body, kuku.gameObject));
    }

    [Fact]
    public void Hurt_TheStrongestAnswerOfTheTargetsTraitsWins()
    {
        Engine.Reset();
        Kuku kuku = Stage<Kuku>(1, out GameObject root);
        GameObject go = Enemy<ParalizeOnHitTrait, ShooterTrait>(root, 3f, 0.81f);
        // DieOnHitTrait is added beside ParalizeOnHitTrait, so the target has two answers to a
        // hit.
        go.AddComponent<DieOnHitTrait>();
        Character enemy = Activate(go);

        // The hit lands on the Body child, yet the victim named is the enemy's root object, and
        // KILLED outranks the stun.
        Victim? victim = Attack.Hurt(AttackType.PLAYER, enemy.transform.Find("Body").gameObject, kuku.gameObject);

        Assert.Same(go, victim.Value.gameObject);
        Assert.Equal(AttackResult.KILLED, victim.Value.attackResult);
        Assert.True(enemy.isDead);
    }
}
