/*
 * Base class for boss characters that act as their own move and ladder trait, running away from
 * players and using shared ladder states. A hit or a CuicuiPower activation kills the boss only
 * while _vulnerable is true. Clearing that flag first means a repeated hit cannot re-enter
 * DeathState. Disappear ends the encounter without a kill, landing first if the boss is airborne.
 * DisappearState and DeathState each wait a set duration, then deactivate the game object.
 */
using static StateMachine;
using UnityEngine;
using UnityEngine.UI;

public abstract class Boss : Character, IMoveLadderTrait, IHurtable, ICuicuiPowerVictim
{
    public float normalGroundVelocity;
    public float normalGroundAcceleration;
    public float normalGroundDeceleration;

    [Space]
    public float normalAirVelocity;
    public float normalAirAcceleration;
    public float normalAirDeceleration;

    [Space]
    public float gravity;
    public float maxFallVelocity;

    [Space]
    public float ladderVelocity;
    public float ladderTolerance;

    [Space]
    public float deathDuration;
    public float disappearDuration;

    protected GameObject powerDamageZone;
    protected Sound vulnerableSound;
    protected Sound deathSound;

    protected RunAwayMoveState _runAwayState;
    protected LadderUpState _ladderUpState;
    protected LadderDownState _ladderDownState;
    protected DisappearFallState _disappearFallState;
    protected DisappearState _disappearState;
    protected DeathState _deathState;
    protected bool _vulnerable;

    /// <summary>
    /// Any attack type counts while the boss is vulnerable. The flag is cleared before the switch,
    /// so a second hit in the same step gets NOT_TARGETABLE.
    /// </summary>
    public virtual AttackResult OnHurt(AttackType type, GameObject attacker)
    {
        if (!_vulnerable)
            return AttackResult.NOT_TARGETABLE;

        _vulnerable = false;
        currentState = _deathState;
        return AttackResult.KILLED;
    }

    /// <summary>
    /// Returns the boss itself, so the shared move and ladder states can treat it as both the trait
    /// and its character.
    /// </summary>
    public Character character
    {
        get
        {
            return this;
        }
    }

    public virtual float GetGroundVelocity()
    {
        return normalGroundVelocity;
    }

    public float GetGroundAcceleration()
    {
        return normalGroundAcceleration;
    }

    public float GetGroundDeceleration()
    {
        return normalGroundDeceleration;
    }

    public virtual float GetAirVelocity()
    {
        return normalAirVelocity;
    }

    public float GetAirAcceleration()
    {
        return normalAirAcceleration;
    }

    public float GetAirDeceleration()
    {
        return normalAirDeceleration;
    }

    public float GetGravity()
    {
        return gravity;
    }

    public float GetMaxFallVelocity()
    {
        return maxFallVelocity;
    }

    public virtual float GetLadderVelocity()
    {
        return ladderVelocity;
    }

    public float GetLadderTolerance()
    {
        return ladderTolerance;
    }

    public virtual StateMachine.State Moving()
    {
        return _runAwayState;
    }

    public StateMachine.State AscendingLadder(Collider2D ladder)
    {
        _ladderUpState.ladder = ladder;
        return _ladderUpState;
    }

    public StateMachine.State DescendingLadder(Collider2D ladder)
    {
        _ladderDownState.ladder = ladder;
        return _ladderDownState;
    }

    /// <summary>
    /// Leaves a ladder facing away from the closest player, or keeps the current direction when
    /// there is no player.
    /// </summary>
    public virtual bool GetLadderTopDirection()
    {
        var player = GetClosestPlayer();
        if (player == null)
            return direction;
        return !GetDirectionToward(player);
    }

    protected override void Awake()
    {
        base.Awake();

        // Looks the children up by name. OnStart and DeathState use powerDamageZone and deathSound
        // without checking them, so those children must exist.
        powerDamageZone = GetChild("PowerDamageZone");
        vulnerableSound = GetChildComponent<Sound>("VulnerableSound");
        deathSound = GetChildComponent<Sound>("DeathSound");

        _runAwayState = new RunAwayMoveState(this);
        _ladderUpState = new LadderUpState(this);
        _ladderDownState = new LadderDownState(this);
        _disappearFallState = new DisappearFallState(this);
        _disappearState = new DisappearState(this);
        _deathState = new DeathState(this);
    }

    protected override void OnStart()
    {
        base.OnStart();

        powerDamageZone.SetActive(false);
        // Starts with no current state and not vulnerable, and queues the Appear animation
        // directly.
        currentState = null;
        _vulnerable = false;
        _animatorNextState = "Appear";
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();
    }

    /// <summary>
    /// Subclasses supply how the power is switched on and off, and DisablePower receives a
    /// soundDelay.
    /// </summary>
    public abstract void EnablePower();
    public abstract void DisablePower(float soundDelay);

    /// <summary>
    /// Returns true only when the activation kills the boss. A dead boss returns false, and a boss
    /// that is not vulnerable is passed to OnStun and also returns false.
    /// </summary>
    public bool OnCuicuiPowerActivate()
    {
        if (isDead)
            return false;
        
        if (_vulnerable)
        {
            _vulnerable = false;
            currentState = _deathState;
            return true;
        }
        else
            OnStun();

        return false;
    }

    /// <summary>
    /// Empty hook that subclasses may override for the stun reaction.
    /// </summary>
    protected virtual void OnStun()
    {
    }

    public void Disappear()
    {
        // Clearing _vulnerable keeps a late hit from turning the exit into a death.
        _vulnerable = false;
        if (isOnGround)
            currentState = _disappearState;
        else
            currentState = _disappearFallState;
    }

    protected class DisappearFallState : StateMachine.State
    {
        private Boss self;

        public DisappearFallState(Boss s)
        {
            self = s;
        }

        public override StateMachine.State Step()
        {
            if (self.isOnGround)
                return self._disappearState;
            else
                return this;
        }
    }

    protected class DisappearState : State
    {
        private Boss self;
        private float _endTime;

        public DisappearState(Boss s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            // Stops horizontal movement, plays the Victory animation and turns off Curse.
            self.SetHorizontalMove(0);
            self._animatorNextState = "Victory";
            self.SetAnimatorBool("Curse", false);
            _endTime = Time.fixedTime + self.disappearDuration;
        }

        public override State Step()
        {
            // Example: entering at fixedTime 20 with a disappearDuration of 2 keeps returning this
            // state until 22, then returns null.
            while (Time.fixedTime < _endTime)
                return this;

            return null;
        }

        public override void OnExit()
        {
            self.gameObject.SetActive(false);
        }
    }

    protected class DeathState : State
    {
        private Boss self;
        private float _endTime;

        public DeathState(Boss s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            self.SetDead();
            self.ClearMove();
            // The body stays kinematic for the whole death animation. OnExit turns kinematic off
            // before deactivating, so the body is left non-kinematic.
            self._body.isKinematic = true;
            self._animatorNextState = "Death";
            self.SetAnimatorBool("Curse", false);
            self.deathSound.Play();
            _endTime = Time.fixedTime + self.deathDuration;
        }

        public override State Step()
        {
            while (Time.fixedTime < _endTime)
                return this;

            return null;
        }

        public override void OnExit()
        {
            // Restores physics before the object is switched off.
            self._body.isKinematic = false;
            self.gameObject.SetActive(false);
        }
    }
}
