using UnityEngine;

// Climbs down the ladder it is given, then walks on from its foot
public class LadderDownState : BaseMoveState
{
    public Collider2D ladder;

    private IMoveLadderTrait self;

    public LadderDownState(IMoveLadderTrait s) : base(s)
    {
        self = s;
    }

    public override void OnEnter()
    {
        self.character.SetHorizontalMove(0.0f);
        self.character.GrabbLadder(ladder);
        ladder = null;
    }

    public override StateMachine.State Step()
    {
        base.Step();
        return Climb(self, false);
    }

    public override void OnExit()
    {
        self.character.ReleaseLadder();
    }
}
