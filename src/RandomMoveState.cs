// Walks at random: a random way when it starts, lands or meets a new pit; up or down the ladders it meets, at random
public class RandomMoveState : BaseMoveState
{
    protected IMoveLadderTrait au;

    // Keeps the way it was given (its spawn's) the next time it starts
    public bool dontTurn;

    private bool _wasOnGround;
    private bool _wasFacingPit;

    protected IMoveLadderTrait self
    {
        get { return au; }
    }

    public RandomMoveState(IMoveLadderTrait s) : base(s)
    {
        au = s;
    }

    public override void OnEnter()
    {
        PassLadders();

        if (!dontTurn)
            au.character.direction = Rand.Bool();
        dontTurn = false;

        _wasOnGround = true;
        _wasFacingPit = false;
    }

    public override StateMachine.State Step()
    {
        base.Step();

        Character character = au.character;

        if (!character.isOnGround)
        {
            character.SetHorizontalMove(0.0f);
            _wasOnGround = false;
            return this;
        }

        StateMachine.State ladder = TakeLadder(au, Rand.Bool(), Rand.Bool());
        if (ladder != null)
            return ladder;

        if (!_wasOnGround)
        {
            character.direction = Rand.Bool();
            _wasOnGround = true;
        }

        if (character.IsFacingPit())
        {
            if (!_wasFacingPit)
                character.direction = Rand.Bool();
            _wasFacingPit = true;
        }
        else
        {
            _wasFacingPit = false;
        }

        Walk(true);
        return this;
    }
}
