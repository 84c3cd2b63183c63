/*
 * Handles an actor's death. OnKill notifies the IDeathListener components on this object and its
 * active children, marks the actor dead, and picks a death state. A character that is still
 * airborne first waits in DeathFallState until it lands, then goes to DeathState. DeathState plays
 * the death animation and sound, returns null once deathTime has passed, and deactivates the
 * actor's object in OnExit. Winning the level also calls OnKill.
 */
using System.Collections.Generic;
using UnityEngine;

public class DeathTrait : PeldariaBehaviour, IKillable, ILevelListener {

    public float deathTime;
    public Sound deathSound;

    protected Actor actor;
    protected Animator animator;

    protected override void Awake() {
        base.Awake();
        actor = GetComponent<Actor>();
        animator = GetComponent<Animator>();
        _deathState = new DeathState(this);
        _deathFallState = new DeathFallState(this);
    }

    /// <summary>
    /// A single static buffer shared by every DeathTrait, so collecting listeners does not create a
    /// new list on each kill.
    /// </summary>
    public static List<IDeathListener> _listeners =
        new List<IDeathListener>(10);

    public void OnKill() {
        // The false argument leaves out inactive children, so disabled listeners get no OnDeath
        // call.
        GetComponentsInChildren(false, _listeners);
        for (int i = 0; i < _listeners.Count; i++) {
            _listeners[i].OnDeath();
        }
        // The buffer is cleared after use so that it does not keep references to listeners between
        // kills.
        _listeners.Clear();

        actor.SetDead();

        Character c = actor as Character;
        // Any actor that is not a Character, or is grounded, goes straight to DeathState. The fall
        // state only runs for airborne characters.
        if (c != null && !c.isOnGround) {
            _deathFallState.character = c;
            actor.currentState = _deathFallState;
        }
        else {
            actor.currentState = _deathState;
        }
    }

    public virtual void OnLevelWon() {
        OnKill();
    }

    public virtual void OnLevelDisapear() {
    }

    DeathState _deathState;
    DeathFallState _deathFallState;

    class DeathFallState : StateMachine.State {
        DeathTrait self;
        public ICharacter character;

        public DeathFallState(DeathTrait s) {
            self = s;
        }

        public override void OnEnter() {
            self.actor.SetAnimatorNextState("DeathFall");
        }

        public override StateMachine.State Step() {
            // The fall state only ends on landing. A character that never lands stays in it.
            if (character.isOnGround)
                return self._deathState;
            return this;
        }

        public override void OnExit() {
            character = null;
        }
    }

    class DeathState : StateMachine.State {
        DeathTrait self;
        float _endTime;

        public DeathState(DeathTrait s) {
            self = s;
        }

        public override void OnEnter() {
            self.actor.SetAnimatorNextState("Death");
            self.actor.SetAnimatorBool("Dead", true);
            if (self.deathSound) {
                self.deathSound.Play(0);
            }
            // Example: with deathTime 1.5 entered at fixedTime 10, Step keeps returning this until
            // fixedTime reaches 11.5.
            _endTime = Time.fixedTime + self.deathTime;
        }

        public override StateMachine.State Step() {
            if (Time.fixedTime < _endTime)
                return this;
            return null;
        }

        public override void OnExit() {
            self.actor.gameObject.SetActive(false);
        }
    }
}
