/*
 * Builds an enemy that runs away and periodically spawns pooled copies of the spawned prefab, with
 * at most maxSpawn alive at once. MoveState counts a randomized cooldown down each step. Once that
 * cooldown is zero while grounded and under the cap, it switches to SpawnState. That coroutine
 * waits, activates one pooled object at the spawner, registers itself as that object's disable
 * listener and returns to Moving. _spawnCount goes up on each successful spawn and down in
 * OnGameObjectDisable.
 */
using System.Collections;
using UnityEngine;

public class SpawnerTrait : BaseMoveLadderTrait, IDisableListener
{
    public GameObject spawned;
    public float spawnPrepareTime;
    public float spawnRecoveryTime;
    public float spawnMinCooldown;
    public float spawnMaxCooldown;
    public int maxSpawn;

    protected MoveState _moveState;
    protected SpawnState _spawnState;
    protected LadderUpState _ladderUpState;
    protected LadderDownState _ladderDownState;
    protected Pool _spawnPool;
    protected float _remainingCooldownTime;
    protected int _spawnCount;

    protected override void Awake()
    {
        base.Awake();
        _moveState = new MoveState(this);
        _spawnState = new SpawnState(this);
        _ladderUpState = new LadderUpState(this);
        _ladderDownState = new LadderDownState(this);
    }

    protected override void OnSetup()
    {
        base.OnSetup();
        // The pool is looked up by the prefab's name, so the pool must be registered under that
        // exact name.
        _spawnPool = Pool.GetPool(spawned.name);
    }

    protected override void OnStart()
    {
        base.OnStart();
        character.returnState = _moveState;
        _remainingCooldownTime = Random.Range(spawnMinCooldown, spawnMaxCooldown);
        _spawnCount = 0;
    }

    public override StateMachine.State Moving()
    {
        // canTurn is switched back on every time the move state is requested.
        _moveState.canTurn = true;
        return _moveState;
    }

    public override StateMachine.State AscendingLadder(Collider2D ladder)
    {
        _ladderUpState.ladder = ladder;
        return _ladderUpState;
    }

    public override StateMachine.State DescendingLadder(Collider2D ladder)
    {
        _ladderDownState.ladder = ladder;
        return _ladderDownState;
    }

    public StateMachine.State Spawning()
    {
        return _spawnState;
    }

    public override bool GetLadderTopDirection()
    {
        // The result is the opposite of the direction toward the closest player; with no player
        // found, the current facing is kept.
        GameObject closestPlayerGo = character.GetClosestPlayer();
        if (closestPlayerGo == null)
        {
            return character.direction;
        }
        return !character.GetDirectionToward(closestPlayerGo);               
    }

    public void OnGameObjectDisable(GameObject other)
    {
        // Each disable reported by a spawned object's DisableSignal frees one slot under maxSpawn.
        _spawnCount--;
    }

    protected class MoveState : RunAwayMoveState
    {
        public MoveState(SpawnerTrait s) : base(s)
        {
        }

        public SpawnerTrait self { get { return (SpawnerTrait)base.self; } }

        public override StateMachine.State Step()
        {
            if (self._remainingCooldownTime > 0.0f)
            {
                self._remainingCooldownTime = Mathf.Max(self._remainingCooldownTime - Time.fixedDeltaTime, 0.0f);
            }
            // All three must hold; with maxSpawn 3 and three spawns alive it keeps fleeing until a
            // disable brings the count back to 2.
            if (self._remainingCooldownTime <= 0.0f && self.character.isOnGround && self._spawnCount < self.maxSpawn)
            {
                return self.Spawning();
            }
            return base.Step();
        }
    }

    public class SpawnState : StateMachine.CoroutineState
    {
        private SpawnerTrait self;

        public SpawnState(SpawnerTrait s)
        {
            self = s;
        }

        public override IEnumerator Coroutine()
        {
            self.character.SetHorizontalMove(0.0f);
            self.character.SetAnimatorNextState("PreSkill");

            float endTime = Time.fixedTime + self.spawnPrepareTime;
            while (Time.fixedTime < endTime)
            {
                yield return this;
            }

            // The skill animation plays and recovery still runs even when the pool yields nothing.
            self.character.SetAnimatorNextState("Skill");
            GameObject spawn = self._spawnPool.Get();
            if (spawn != null)
            {
                Transform spawnTransform = spawn.transform;
                // The parent is set first without keeping world position, then the world position
                // is assigned, so the spawn lands exactly on the spawner.
                spawnTransform.SetParent(self.transform.parent, false);
                spawnTransform.position = self.character.position;
                // The quaternion (0,1,0,0) is a half turn about Y, so the spawn is mirrored when
                // the spawner's direction is true.
                spawnTransform.rotation = self.character.direction ? new Quaternion(0, 1, 0, 0) : Quaternion.identity;
                spawn.SetActive(true);
                spawn.GetComponent<DisableSignal>().listener = self;
                // The count only rises when an object was actually obtained and activated.
                self._spawnCount++;
            }

            endTime = Time.fixedTime + self.spawnRecoveryTime;
            while (Time.fixedTime < endTime)
            {
                yield return this;
            }
            yield return self.Moving();
        }

        public override void OnExit()
        {
            base.OnExit();
            // Runs on any exit, so a fresh random delay precedes every spawn attempt.
            self._remainingCooldownTime = Random.Range(self.spawnMinCooldown, self.spawnMaxCooldown);
        }
    }
}
