// Goes back and forth on its floor, turning at walls and pits
public class CycleMoveState : BaseMoveState
{
    public CycleMoveState(IMoveTrait s) : base(s)
    {
    }

    public override StateMachine.State Step()
    {
        base.Step();

        if (!av.character.isOnGround)
        {
            av.character.SetHorizontalMove(0.0f);
            return this;
        }

        Walk(false);
        return this;
    }
}
