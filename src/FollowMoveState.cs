using UnityEngine;

// Goes after its target (the closest player unless told otherwise): toward it on its floor, by the ladders
// leading to its floor, dropping down pits when it is below
public class FollowMoveState : BaseMoveState
{
    protected IMoveLadderTrait au;

    // Keeps the way it was given (its spawn's) the next time it starts
    public bool dontTurn;

    public FollowMoveState(IMoveLadderTrait s) : base(s)
    {
        au = s;
    }

    public virtual GameObject GetTarget()
    {
        return au.character.GetClosestPlayer();
    }

    public override void OnEnter()
    {
        PassLadders();

        GameObject target = GetTarget();
        if (!dontTurn && target != null)
            au.character.direction = au.character.GetDirectionToward(target);
        dontTurn = false;
    }

    public override StateMachine.State Step()
    {
        base.Step();

        Character character = au.character;

        if (!character.isOnGround)
        {
            character.SetHorizontalMove(0.0f);
            return this;
        }

        GameObject target = GetTarget();
        if (target == null || !target.activeInHierarchy)
        {
            TakeLadder(au, false, false);
            Walk(false);
            return this;
        }

        bool above = character.IsAbove(target);
        bool below = character.IsBelow(target);

        StateMachine.State ladder = TakeLadder(au, above, below);
        if (ladder != null)
            return ladder;

        if (!above && !below)
            character.direction = character.GetDirectionToward(target);

        Walk(below);
        return this;
    }
}
