// Climbs up the ladder it is given, then walks away from its top
public class LadderUpState : LadderMoveState
{
    public LadderUpState(IMoveLadderTrait s) : base(s, true)
    {
    }
}
