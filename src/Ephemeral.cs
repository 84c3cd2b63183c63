/*
 * When the level is won, an Actor that is still alive is marked dead and moves to a state that
 * requests the Death animator state on entry and then stays there. When the level disappears, the
 * Actor simply deactivates its GameObject.
 */
using UnityEngine;

public class Ephemeral : Actor
{
    class DisappearState : StateMachine.State
    {
        Ephemeral self;

        public DisappearState(Ephemeral s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            self.SetAnimatorNextState("Death");
        }

        /// <summary>
        /// Returning itself keeps the state machine in this state for good.
        /// </summary>
        public override StateMachine.State Step()
        {
            return this;
        }
    }

    DisappearState _disappearState;

    protected StateMachine.State Disappearing()
    {
        return _disappearState;
    }

    protected override void Awake()
    {
        base.Awake();
        _disappearState = new DisappearState(this);
    }

    public override void OnLevelWon()
    {
        if (!isDead)
        {
            SetDead();
            currentState = Disappearing();
        }

    }

    public override void OnLevelDisapear()
    {
        this.gameObject.SetActive(false);
    }
}
