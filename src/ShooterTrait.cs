/*
 * Builds an enemy that wanders and fires straight horizontal pooled EnemyMissile objects at
 * players in its line of sight. MoveState counts a fixed cooldown down each step. Once the
 * cooldown is zero, a ray cast forward from the shoot position detects a live Actor on the player
 * layers and tags, and the state switches to ShootState. That coroutine stops, waits, fires a
 * missile with no gravity or deceleration, waits again and returns to Moving. Leaving it or a
 * player-side hit resets the cooldown to shootCooldown.
 */
using System.Collections;
using UnityEngine;

public class ShooterTrait : BaseMoveLadderTrait, IHurtable
{
    public float shootPrepareTime;
    public float shootRecoveryTime;
    public float shootCooldown;
    public Vector2 shootOffset;
    public float sightRange;
    public float projectileVelocity;

    public class MoveState : RandomMoveState
    {
        public MoveState(ShooterTrait s) : base(s)
        {
        }
        public ShooterTrait self { get { return (ShooterTrait)base.self; } }

        public override StateMachine.State Step()
        {
            if (self._remainingCooldownTime > 0.0f)
            {
                self._remainingCooldownTime = Mathf.Max(self._remainingCooldownTime - Time.fixedDeltaTime, 0.0f);
            }
            if (self._remainingCooldownTime <= 0.0f)
            {
                // The ray starts at the muzzle point, follows the current facing and reaches at
                // most sightRange; the closest hit is taken, so anything nearer on those layers
                // masks a player behind it.
                Collisions.Collision? col = Collisions.RayCastClosest(Layers.Body, Layers.PlayerTags, self.GetShootPosition(), self.character.direction ? Vector2.right : Vector2.left, self.sightRange, false);
                if (col.HasValue)
                {
                    // GetComponentInParent also searches ancestors, so hitting a child collider of
                    // a player still finds its Actor; a dead Actor does not trigger a shot.
                    Actor actor = col.Value.gameObject.GetComponentInParent<Actor>();
                    if (actor != null && !actor.isDead)
                    {
                        return self.Shooting();
                    }
                }
            }
            return base.Step();
        }
    }

    public class ShootState : StateMachine.CoroutineState
    {
        private ShooterTrait self;

        public ShootState(ShooterTrait s)
        {
            self = s;
        }

        public override IEnumerator Coroutine()
        {
            self.character.SetHorizontalMove(0.0f);
            // Unlike the cloche shooter, it does not turn toward a player; it fires in whatever
            // direction the ray found the target.
            self.character.SetAnimatorNextState("PreSkill");

            float endTime = Time.fixedTime + self.shootPrepareTime;
            while (Time.fixedTime < endTime)
            {
                yield return this;
            }

            GameObject missile = self._missilePool.Get();
            if (missile == null)
            {
                yield return self.Moving();
            }

            missile.transform.position = self.GetShootPosition();
            EnemyMissile missileAi = missile.GetComponent<EnemyMissile>();
            missileAi.thrower = self.gameObject;
            // Speed is mirrored by facing with zero vertical speed; projectileVelocity 5 facing
            // false gives (-5,0).
            missileAi.velocity = new Vector2(self.character.direction ? self.projectileVelocity : -self.projectileVelocity, 0.0f);
            missileAi.deceleration = 0.0f;
            missileAi.gravity = 0.0f;
            missileAi.maxFallVelocity = 0.0f;
            missile.SetActive(true);
            self.character.SetAnimatorNextState("Skill");

            endTime = Time.fixedTime + self.shootRecoveryTime;
            while (Time.fixedTime < endTime)
            {
                yield return this;
            }
            yield return self.Moving();
        }

        public override void OnExit()
        {
            base.OnExit();
            // Set on any exit, so every shot, even an interrupted one, is followed by the full
            // shootCooldown.
            self._remainingCooldownTime = self.shootCooldown;
        }
    }

    protected MoveState _moveState;
    protected ShootState _shootState;
    protected LadderUpState _ladderUpState;
    protected LadderDownState _ladderDownState;
    protected Pool _missilePool;
    protected float _remainingCooldownTime;

    protected override void Awake()
    {
        base.Awake();
        _moveState = new MoveState(this);
        _shootState = new ShootState(this);
        _ladderUpState = new LadderUpState(this);
        _ladderDownState = new LadderDownState(this);
    }

    protected override void OnSetup()
    {
        base.OnSetup();
        _missilePool = Pool.GetPool("EnemyMissile");
    }

    protected override void OnStart()
    {
        base.OnStart();
        _moveState.dontTurn = true;
        character.returnState = _moveState;
        // A zero cooldown lets it fire on the first step if a live player is already in sight.
        _remainingCooldownTime = 0.0f;
    }

    public AttackResult OnHurt(AttackType type, GameObject attacker)
    {
        if (type == AttackType.PLAYER || type == AttackType.MAID || type == AttackType.KUKU_POWER)
        {
            // Player-side hits delay the next shot but the enemy itself is reported
            // NOT_TARGETABLE.
            _remainingCooldownTime = shootCooldown;
        }
        return AttackResult.NOT_TARGETABLE;
    }

    public override StateMachine.State Moving()
    {
        return _moveState;
    }

    public StateMachine.State Shooting()
    {
        return _shootState;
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

    public override bool GetLadderTopDirection()
    {
        return Rand.Bool();
    }

    public Vector2 GetShootPosition()
    {
        Vector2 offset = shootOffset;
        if (!character.direction)
        {
            offset.x = -offset.x;
        }
        return (Vector2)transform.position + offset;
    }
}
