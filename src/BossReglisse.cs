/*
 * Drives a boss whose power makes it chase one fixed player's avatar using the follow-move logic,
 * including ladders. _powerEnabled routes Moving to PowerState and aims ladder tops at the closest
 * player. The velocity getters use the power speeds whenever the boss is not _vulnerable.
 * DisablePower clears the power and makes the boss vulnerable. StunState returns to returnState
 * once CuicuiPower.instance.id is negative.
 */
using UnityEngine;

public class BossReglisse : Boss {
    [Space]
    public float powerGroundVelocity;
    public float powerAirVelocity;
    public float powerLadderVelocity;

    public override float GetGroundVelocity() {
        // This branch depends on _vulnerable, not _powerEnabled, so the power speeds apply until
        // DisablePower sets _vulnerable, even if the power was never enabled.
        if (!_vulnerable) {
            return powerGroundVelocity;
        }
        return base.GetGroundVelocity();
    }
    public override float GetAirVelocity() {
        if (!_vulnerable) {
            return powerAirVelocity;
        }
        return base.GetAirVelocity();
    }
    public override float GetLadderVelocity() {
        if (!_vulnerable) {
            return powerLadderVelocity;
        }
        return base.GetLadderVelocity();
    }

    PowerState _powerState;
    StunState _stunState;

    bool _powerEnabled;

    protected override void OnStun() {
        // Powered, it may have been on a ladder that the stun released
        returnState = _powerEnabled ? _powerState : currentState;
        currentState = _stunState;
    }

    public override StateMachine.State Moving() {
        // Wherever the shared movement logic asks for the moving state, a powered boss gets
        // PowerState instead, so the chase is not dropped after a ladder or other transition.
        if (_powerEnabled)
            return _powerState;
        return base.Moving();
    }

    public override bool GetLadderTopDirection() {
        if (_powerEnabled) {
            GameObject player = GetClosestPlayer();
            // If no player is found, the boss keeps its current facing.
            if (player == null)
                return direction;
            return GetDirectionToward(player);
        }
        return base.GetLadderTopDirection();
    }

    protected override void Awake() {
        base.Awake();
        _powerState = new PowerState(this);
        _stunState = new StunState(this);
        // The chase target is set once here, to the avatar of the player using character 2.
        _powerState.target = GameManager.instance.GetPlayerUsingCharacter(2).avatarGameObject;
    }

    protected override void OnStart() {
        base.OnStart();
        // The power flag is cleared on each start, so the boss begins unpowered and Moving and
        // GetLadderTopDirection use the base behaviour.
        _powerEnabled = false;
    }

    public override void EnablePower() {
        powerDamageZone.SetActive(true);
        SetAnimatorBool("SuperPower", true);
        _powerEnabled = true;
        currentState = _powerState;
    }

    public override void DisablePower(float soundDelay) {
        _vulnerable = true;
        vulnerableSound.Play(soundDelay);
        powerDamageZone.SetActive(false);
        SetAnimatorBool("SuperPower", false);
        SetAnimatorBool("Curse", true);
        // The flag is cleared together with the state change, so later Moving calls fall back to
        // base.Moving instead of resuming the chase.
        _powerEnabled = false;
        currentState = _runAwayState;
    }

    /// <summary>
    /// Adds nothing to FollowMoveState except a fixed target object, which GetTarget returns.
    /// </summary>
    class PowerState : FollowMoveState {
        public GameObject target;

        public PowerState (BossReglisse s) : base(s) {
        }

        public override GameObject GetTarget() {
            return target;
        }
    }

    class StunState : StateMachine.State {
        BossReglisse self;

        public StunState(BossReglisse s) {
            self = s;
        }

        public override void OnEnter() {
            self.ClearMove();
            // Unlike the other boss's stun, the animation is queued whether or not the boss is
            // vulnerable: Stun on the ground and StunFall in the air.
            if (self.isOnGround) {
                self.SetAnimatorNextState("Stun");
            }
            else {
                self.SetAnimatorNextState("StunFall");
            }
            self.SetAnimatorBool("Stun", true);
            self.SetAnimatorBool("Cuicui", true);
        }

        public override StateMachine.State Step() {
            if (CuicuiPower.instance.id < 0)
                return self.returnState;
            return this;
        }

        public override void OnExit() {
            self.SetAnimatorBool("Stun", false);
            self.SetAnimatorBool("Cuicui", false);
        }
    }
}
