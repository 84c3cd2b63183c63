/*
 * Makes a character stunnable by player-side hits and killable by power-ups and some other
 * attacks. CuicuiStunState holds the character until CuicuiPower.instance.id turns negative.
 * StunRecoveryState holds it for stunRecoveryTime. Both hand back actor.returnState. OnHurt,
 * Release and Teleport choose between the two states with the same id test, and a repeat hit
 * during recovery only restarts the timer.
 */
using UnityEngine;

public class ParalizeOnHitTrait : PeldariaBehaviour, IHurtable, IParalyzable, ICuicuiPowerVictim
{
    public float stunRecoveryTime;

    protected Character actor;
    private CuicuiStunState _cuicuiStunState;
    private StunRecoveryState _stunRecoveryState;

    protected override void Awake()
    {
        base.Awake();
        _cuicuiStunState = new CuicuiStunState(this);
        _stunRecoveryState = new StunRecoveryState(this);
        actor = GetComponent<Character>();
    }

    public virtual AttackResult OnHurt(AttackType type, GameObject attacker)
    {
        if (actor.isDead)
        {
            return AttackResult.NOT_TARGETABLE;
        }
        switch (type)
        {
            // These stun only while CuicuiPower.instance.id is negative; otherwise they are
            // reported NOT_TARGETABLE.
            case AttackType.KUKU_POWER:
            case AttackType.PLAYER:
            case AttackType.MAID:
                if (CuicuiPower.instance.id < 0)
                {
                    // Reset pushes the end time out from the current moment and replays the stun
                    // animation without leaving and re-entering the state.
                    if (actor.currentState != _stunRecoveryState)
                    {
                        actor.currentState = _stunRecoveryState;
                    }
                    else
                    {
                        _stunRecoveryState.Reset();
                    }
                    return AttackResult.STUNNED;
                }
                return AttackResult.NOT_TARGETABLE;

            // These kill outright whatever the CuicuiPower id is; only the dead check above can
            // stop them.
            case AttackType.POWER_UP_MISSILE:
            case AttackType.POWER_UP_MINE:
            case AttackType.POWER_UP_BOMB:
            case AttackType.JACK_POWER:
            case AttackType.TWINS_POWER:
                Killable.Kill(gameObject);
                return AttackResult.KILLED;

            default:
                return AttackResult.NOT_TARGETABLE;
        }
    }

    public bool OnCuicuiPowerActivate()
    {
        // Any live character is put into CuicuiStunState even if it is already stunned; the method
        // always returns false.
        if (!actor.isDead)
        {
            actor.currentState = _cuicuiStunState;
        }
        return false;
    }

    /// <summary>
    /// Picks the stun that holds the character after release, using the same id test as OnHurt.
    /// </summary>
    public void Release()
    {
        if (CuicuiPower.instance.id < 0)
        {
            actor.currentState = _stunRecoveryState;
        }
        else
        {
            actor.currentState = _cuicuiStunState;
        }
    }

    public void Teleport(Vector2 position)
    {
        if (CuicuiPower.instance.id < 0)
        {
            actor.currentState = _stunRecoveryState;
        }
        else
        {
            actor.currentState = _cuicuiStunState;
        }
        // The position is applied after the state switch, so the new stun state is entered at the
        // old position.
        transform.position = position;
    }

    /// <summary>
    /// Holds the character stunned until CuicuiPower.instance.id turns negative, then hands back
    /// actor.returnState.
    /// </summary>
    private class CuicuiStunState : StateMachine.State
    {
        private ParalizeOnHitTrait self;
        
        public CuicuiStunState(ParalizeOnHitTrait s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            if (self.actor.isOnGround)
            {
                self.actor.SetAnimatorNextState("Stun");
            }
            else
            {
                self.actor.SetAnimatorNextState("StunFall");
            }
            // Both animator bools set here are cleared in OnExit, so leaving by any path resets
            // them.
            self.actor.SetAnimatorBool("Stun", true);
            self.actor.SetAnimatorBool("Cuicui", true);
            Character character = self.actor;
            if (character)
            {
                character.ClearMove();
            }
        }

        public override StateMachine.State Step()
        {
            if (CuicuiPower.instance.id < 0)
            {
                return self.actor.returnState;
            }
            return this;
        }

        public override void OnExit()
        {
            self.actor.SetAnimatorBool("Stun", false);
            self.actor.SetAnimatorBool("Cuicui", false);
        }
    }

    private class StunRecoveryState : StateMachine.State
    {
        private ParalizeOnHitTrait self;
        private float _endTime;

        public StunRecoveryState(ParalizeOnHitTrait s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            if (self.actor.isOnGround)
            {
                self.actor.SetAnimatorNextState("Stun");
            }
            else
            {
                self.actor.SetAnimatorNextState("StunFall");
            }
            self.actor.SetAnimatorBool("Stun", true);
            Character character = self.actor;
            if (character)
            {
                character.ClearMove();
            }
            Reset();
        }

        /// <summary>
        /// Recovery ends on the first fixed step at or past _endTime, returning to
        /// actor.returnState.
        /// </summary>
        public override StateMachine.State Step()
        {
            if (Time.fixedTime >= _endTime)
            {
                return self.actor.returnState;
            }
            return this;
        }

        public override void OnExit()
        {
            self.actor.SetAnimatorBool("Stun", false);
        }

        /// <summary>
        /// Example: stunRecoveryTime 1.5, hit at fixedTime 10, so recovery ends at 11.5; a second
        /// hit at 11 moves the end to 12.5.
        /// </summary>
        public void Reset()
        {
            if (self.actor.isOnGround)
            {
                self.actor.SetAnimatorNextState("Stun");
            }
            else
            {
                self.actor.SetAnimatorNextState("StunFall");
            }
            _endTime = Time.fixedTime + self.stunRecoveryTime;
        }
    }
}
