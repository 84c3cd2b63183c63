using UnityEngine;

// Climbs the ladder it is given, up or down, then walks on from its end
public abstract class LadderMoveState : BaseMoveState
{
    public Collider2D ladder;

    private IMoveLadderTrait self;
    private bool _up;

    protected LadderMoveState(IMoveLadderTrait s, bool up) : base(s)
    {
        self = s;
        _up = up;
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
        return Climb(self, _up);
    }

    public override void OnExit()
    {
        self.character.ReleaseLadder();
    }
}
