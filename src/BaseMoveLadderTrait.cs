/*
 * Declares the tuning values and the abstract ladder state hooks that a ladder-capable movement
 * trait adds to the base movement trait.
 */
using UnityEngine;

public abstract class BaseMoveLadderTrait : BaseMoveTrait, IMoveLadderTrait
{
    public float ladderVelocity;
    public float ladderTolerance;

    public abstract bool GetLadderTopDirection();
    public abstract StateMachine.State AscendingLadder(Collider2D ladder);
    public abstract StateMachine.State DescendingLadder(Collider2D ladder);

    public virtual float GetLadderVelocity()
    {
        return ladderVelocity;
    }

    public virtual float GetLadderTolerance()
    {
        return ladderTolerance;
    }
}
