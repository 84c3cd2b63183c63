/*
 * Makes a ladder-using character alternate between random wandering and timed boosts that use
 * follow movement and faster movement values. The states form a cycle: NormalMoveState counts a
 * random cooldown down, BoostingState stands still for boostBootTime, BoostMoveState runs for
 * boostTime with _boosted set, and RestingState stands still for boostRecoveryTime before drawing
 * the next cooldown. The speed getters, Moving, GetLadderTopDirection and the boosted property all
 * read _boosted, so clearing it switches the movement values at once. A hurt from three attack
 * types, OnKilled and OnCuicuiPowerActivate each redraw the cooldown and clear _boosted without
 * changing the current state.
 */
using static StateMachine;
using UnityEngine;

public class BoostFollowMoveTrait : BaseMoveLadderTrait, IHurtable, IBoosted, IKillListener, ICuicuiPowerVictim
{
    public float boostGroundVelocity;
    public float boostGroundAcceleration;
    public float boostGroundDeceleration;
    public float boostAirVelocity;
    public float boostAirAcceleration;
    public float boostAirDeceleration;
    public float boostLadderVelocity;
    
    public float boostTime;
    public float boostBootTime;
    public float boostRecoveryTime;

    public float boostCooldownMin;
    public float boostCooldownMax;

    protected NormalMoveState _moveState;
    protected BoostMoveState _boostMoveState;
    protected LadderUpState _ladderUpState;
    protected LadderDownState _ladderDownState;
    protected BoostingState _boostingState;
    protected RestingState _restingState;

    /// <summary>
    /// _boostRemainingTime is loaded by BoostingState and counted down only in BoostMoveState.
    /// _coolDownRemainingTime counts down only while NormalMoveState steps, so time spent on
    /// ladders does not bring the next boost closer.
    /// </summary>
    protected float _boostRemainingTime;
    protected float _coolDownRemainingTime;
    protected bool _boosted;

    public bool boosted { get { return _boosted; } }

    protected override void Awake()
    {
        base.Awake();
        
        _moveState = new NormalMoveState(this);
        _boostMoveState = new BoostMoveState(this);
        _ladderUpState = new LadderUpState(this);
        _ladderDownState = new LadderDownState(this);
        _boostingState = new BoostingState(this);
        _restingState = new RestingState(this);
    }

    protected override void OnStart()
    {
        base.OnStart();
        
        _moveState.dontTurn = true;
        character.returnState = _moveState;
        // The float Random.Range can return either bound. For example, min 2 and max 5 might give
        // 3.4 seconds of wandering before the first boost.
        _coolDownRemainingTime = Random.Range(boostCooldownMin, boostCooldownMax);
        _boosted = false;
    }

    /// <summary>
    /// Always answers NOT_TARGETABLE, so this trait never takes damage. A PLAYER, MAID or
    /// KUKU_POWER hit still cancels a running boost and restarts the cooldown.
    /// </summary>
    public AttackResult OnHurt(AttackType type, GameObject attacker)
    {
        if (type == AttackType.PLAYER || type == AttackType.MAID || type == AttackType.KUKU_POWER)
        {
            _coolDownRemainingTime = Random.Range(boostCooldownMin, boostCooldownMax);
            _boosted = false;
        }

        return AttackResult.NOT_TARGETABLE;
    }

    public void OnKilled()
    {
        _coolDownRemainingTime = Random.Range(boostCooldownMin, boostCooldownMax);
        _boosted = false;
    }

    /// <summary>
    /// Does the same reset as a hurt and reports false to the caller.
    /// </summary>
    public bool OnCuicuiPowerActivate()
    {
        _coolDownRemainingTime = Random.Range(boostCooldownMin, boostCooldownMax);
        _boosted = false;

        return false;
    }

    /// <summary>
    /// Picks the move state from _boosted. A boosted character coming off a ladder resumes
    /// BoostMoveState with whatever boost time is left, and an unboosted one resumes wandering.
    /// </summary>
    public override StateMachine.State Moving()
    {
        if (_boosted)
            return BoostMoving();
        return NormalMoving();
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

    public StateMachine.State NormalMoving()
    {
        return _moveState;
    }

    public StateMachine.State BoostMoving()
    {
        return _boostMoveState;
    }

    public StateMachine.State Boosting()
    {
        return _boostingState;
    }

    public StateMachine.State Resting()
    {
        return _restingState;
    }

    /// <summary>
    /// While boosted, the character leaves a ladder toward the closest player, or keeps its
    /// direction if there is none. Otherwise it picks a random side.
    /// </summary>
    public override bool GetLadderTopDirection()
    {
        if (_boosted)
        {
            var player = character.GetClosestPlayer();
            if (player == null)
                return character.direction;
            return character.GetDirectionToward(player);
        }
        else
            return Rand.Bool();
    }
    
    public override float GetGroundVelocity()
    {
        return _boosted ? boostGroundVelocity : normalGroundVelocity;
    }

    public override float GetGroundAcceleration()
    {
        return _boosted ? boostGroundAcceleration : normalGroundAcceleration;
    }

    public override float GetGroundDeceleration()
    {
        return _boosted ? boostGroundDeceleration : normalGroundDeceleration;
    }

    public override float GetAirVelocity()
    {
        return _boosted ? boostAirVelocity : normalAirVelocity;
    }

    public override float GetAirAcceleration()
    {
        return _boosted ? boostAirAcceleration : normalAirAcceleration;
    }

    public override float GetAirDeceleration()
    {
        return _boosted ? boostAirDeceleration : normalAirDeceleration;
    }

    public override float GetLadderVelocity()
    {
        // When unboosted, the ladder speed comes from the base trait rather than from a normal
        // field.
        if (_boosted)
            return boostLadderVelocity;
        return base.GetLadderVelocity();
    }

    protected class NormalMoveState : RandomMoveState
    {
        public NormalMoveState(BoostFollowMoveTrait s) : base(s) { }
        public BoostFollowMoveTrait self { get { return (BoostFollowMoveTrait)au; } }

        public override StateMachine.State Step()
        {
            // The cooldown is clamped at zero. With 0.05 left and a fixedDeltaTime of 0.02, the
            // steps go to 0.03, then 0.01, then 0, and that third step switches to Boosting.
            if (self._coolDownRemainingTime > 0)
                self._coolDownRemainingTime = Mathf.Max(self._coolDownRemainingTime - Time.fixedDeltaTime, 0);

            if (self._coolDownRemainingTime <= 0)
                return self.Boosting();
            return base.Step();
        }
    }

    protected class BoostingState : StateMachine.State
    {
        private BoostFollowMoveTrait self;
        private float _endTime;

        public BoostingState(BoostFollowMoveTrait s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            self.character.SetAnimatorNextState("Boost");
            self.character.SetAnimatorBool("Boost", true);
            // Stops horizontal movement for the wind-up. The boost time is loaded only when the
            // wind-up ends.
            self.character.SetHorizontalMove(0);
            _endTime = Time.fixedTime + self.boostBootTime;
        }

        public override StateMachine.State Step()
        {
            if (Time.fixedTime < _endTime)
                return this;

            // Loaded just before BoostMoveState, so its countdown starts full.
            self._boostRemainingTime = self.boostTime;

            return self.BoostMoving();
        }

        public override void OnExit()
        {
            self.character.SetAnimatorBool("Boost", false);
        }
    }

    protected class BoostMoveState : FollowMoveState
    {
        public BoostMoveState(BoostFollowMoveTrait s) : base(s) { }
        public BoostFollowMoveTrait self { get { return (BoostFollowMoveTrait)au; } }

        public override void OnEnter()
        {
            base.OnEnter();
            // Entering sets _boosted, which switches every speed getter and the ladder exit rule
            // to their boosted behaviour.
            self._boosted = true;
        }

        public override StateMachine.State Step()
        {
            // Example: a boostTime of 1 with a fixedDeltaTime of 0.02 gives about 50 steps of
            // boosted following before Resting. The value is reset to 0 on the way out.
            self._boostRemainingTime -= Time.fixedDeltaTime;

            if (self._boostRemainingTime <= 0)
            {
                self._boostRemainingTime = 0;
                self._boosted = false;
                return self.Resting();
            }

            return base.Step();
        }

        public override void OnInterrupt()
        {
            // An interrupt ends the boost outright, so a later Moving() returns the normal state.
            self._boosted = false;
            self._boostRemainingTime = 0;
        }
    }

    protected class RestingState : StateMachine.State
    {
        private BoostFollowMoveTrait self;
        private float _endTime;

        public RestingState(BoostFollowMoveTrait s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            self.character.SetAnimatorNextState("Rest");
            self.character.SetAnimatorBool("Rest", true);
            self.character.SetHorizontalMove(0);
            _endTime = Time.fixedTime + self.boostRecoveryTime;
        }

        public override StateMachine.State Step()
        {
            if (Time.fixedTime < _endTime)
                return this;

            // The next cooldown is drawn only when the rest ends, so the wait for the next boost
            // starts counting from here.
            self._coolDownRemainingTime = Random.Range(self.boostCooldownMin, self.boostCooldownMax);

            return self.NormalMoving();
        }

        public override void OnExit()
        {
            self.character.SetAnimatorBool("Rest", false);
        }
    }
}
