/*
 * Hazard that hurts, with a BOOSTED_ENEMY attack, anything staying in its trigger while it is
 * alive. When the level is won, it marks itself dead and switches to a state that plays the Death
 * animation and then idles.
 */
using UnityEngine;

public class Trap : Actor
{
    private class DisappearState : StateMachine.State
    {
        private Trap self;

        public DisappearState(Trap s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            self.SetAnimatorNextState("Death");
        }

        public override StateMachine.State Step()
        {
            return this;
        }
    }

    private DisappearState _disappearState;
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
            // Using SetDead to prevent attack() and to hide if offscreen
            // Can't use Banish because it destroy the gameObject
            SetDead();

            // Marking it dead first makes OnTriggerStay2D return early from the next physics step
            // on.
            currentState = Disappearing();
        }
    }

    private void OnTriggerStay2D(Collider2D col)
    {
        if (isDead)
            return;

        // Called every physics step while a collider stays inside, so any damage limits must come
        // from Attack.Hurt.
        Attack.Hurt(AttackType.BOOSTED_ENEMY, col.gameObject, gameObject);
    }
}
