using UnityEngine;

// Climbs up the ladder it is given, then walks away from its top
public class LadderUpState : BaseMoveState
{
    public Collider2D ladder;

    private IMoveLadderTrait self;

    public LadderUpState(IMoveLadderTrait s) : base(s)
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
        return Climb(self, true);
    }

    public override void OnExit()
    {
        self.character.ReleaseLadder();
    }
}
