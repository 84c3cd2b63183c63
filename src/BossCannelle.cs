/*
 * Drives a boss that, with its power on, flies straight at one fixed player's avatar, and is then
 * made vulnerable and sent into a run-away state. EnablePower and DisablePower switch the damage
 * zone, the animator flags and the current state. OnStun stores the current state in returnState
 * and enters StunState. StunState resumes the stored state once CuicuiPower.instance.id is
 * negative.
 */
using UnityEngine;

public class BossCannelle : Boss {
    [Space]
    public float powerVelocity;

    PowerState _powerState;
    StunState _stunState;

    protected override void OnStun() {
        // The interrupted state is saved first so that StunState.Step can return to exactly what
        // the boss was doing.
        returnState = currentState;
        currentState = _stunState;
    }

    protected override void Awake() {
        base.Awake();
        _powerState = new PowerState(this);
        _stunState = new StunState(this);
        // The chase target is set once here, to the avatar of the player using character 1.
        // PowerState never chooses another target.
        _powerState.target = GameManager.instance.GetPlayerUsingCharacter(1).avatarGameObject;
    }

    public override void EnablePower() {
        powerDamageZone.SetActive(true);
        SetAnimatorBool("SuperPower", true);
        currentState = _powerState;
    }

    public override void DisablePower(float soundDelay) {
        _vulnerable = true;
        vulnerableSound.Play(soundDelay);
        powerDamageZone.SetActive(false);
        SetAnimatorBool("SuperPower", false);
        SetAnimatorBool("Curse", true);
        currentState = _runAwayState;
    }

    class PowerState : StateMachine.State {
        BossCannelle self;

        public GameObject target;

        public PowerState(BossCannelle s) {
            self = s;
        }

        public override void OnEnter() {
            self.SetAnimatorNextState("IdleSpell");
            self.isKinematic = true;
            self.isFlying = true;
        }

        public override StateMachine.State Step() {
            Vector2 position = self.transform.position;
            Vector2 targetPosition = target.transform.position;
            targetPosition.y += 0.5f;
            Vector2 move = targetPosition - position;
            Vector2 velocity = Vector2.zero;
            // Within 0.2 units the velocity stays zero and the facing is kept, so the boss holds
            // still instead of stepping past the point on each tick.
            if (Mathf.Abs(move.magnitude) > 0.2f) {
                move.Normalize();
                // powerVelocity is in units per second, scaled to one physics tick. With
                // powerVelocity 5 and fixedDeltaTime 0.02, the boss moves 0.1 units per Step.
                velocity = move * self.powerVelocity * Time.fixedDeltaTime;
                self.direction = move.x > 0;
            }

            Vector2 newPosition = self.position + velocity;
            // The next position is clamped to x in [-14.5, 14.5] and y in [-9.5, 8.5], so the boss
            // stays inside that box even when the target is outside it.
            newPosition = new Vector2(
                Mathf.Clamp(newPosition.x, -14.5f, 14.5f),
                Mathf.Clamp(newPosition.y, -9.5f, 8.5f)
            );
            self.KinematicMove(newPosition, false);
            return this;
        }

        public override void OnExit() {
            self.isKinematic = false;
            self.isFlying = false;
        }
    }

    class StunState : StateMachine.State {
        BossCannelle self;

        public StunState(BossCannelle s) {
            self = s;
        }

        public override void OnEnter() {
            self.ClearMove();
            // Only a vulnerable boss gets a stun animation queued. The Stun and Cuicui flags below
            // are set in both cases.
            if (self._vulnerable) {
                if (self.isOnGround) {
                    self.SetAnimatorNextState("Stun");
                }
                else {
                    self.SetAnimatorNextState("StunFall");
                }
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
