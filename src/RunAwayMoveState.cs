using UnityEngine;

// Keeps away from the closest player: takes the ladders leading off its floor, drops down pits unless the player
// is below, and turns its back on it when it lands and whenever it may turn
public class RunAwayMoveState : BaseMoveState
{
    protected IMoveLadderTrait self;

    // Turns away from the closest player at its next step on the ground
    public bool canTurn;

    bool _wasOnGround;

    public RunAwayMoveState(IMoveLadderTrait s) : base(s)
    {
        self = s;
    }

    public override void OnEnter()
    {
        PassLadders();
    }

    public override StateMachine.State Step()
    {
        base.Step();

        Character character = self.character;

        if (!character.isOnGround)
        {
            _wasOnGround = false;
            character.SetHorizontalMove(0.0f);
            return this;
        }

        GameObject player = character.GetClosestPlayer();
        if (player == null)
        {
            TakeLadder(self, false, false);
            Walk(false);
            return this;
        }

        bool above = character.IsAbove(player);
        bool below = character.IsBelow(player);

        StateMachine.State ladder = TakeLadder(self, !above, !below);
        if (ladder != null)
            return ladder;

        if (!_wasOnGround || canTurn)
        {
            character.direction = !character.GetDirectionToward(player);
            _wasOnGround = true;
            canTurn = false;
        }

        Walk(!below);
        return this;
    }
}
