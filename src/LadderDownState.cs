// Climbs down the ladder it is given, then walks on from its foot
public class LadderDownState : LadderMoveState
{
    public LadderDownState(IMoveLadderTrait s) : base(s, false)
    {
    }
}
