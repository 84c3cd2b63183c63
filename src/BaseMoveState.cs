using UnityEngine;

// A walking enemy: each step the character takes its trait's physics (they change on mud, on ice, when boosted)
public abstract class BaseMoveState : StateMachine.State
{
    protected IMoveTrait av;

    private Collider2D _passedLadderBehind;
    private Collider2D _passedLadderBelow;

    public BaseMoveState(IMoveTrait s)
    {
        av = s;
    }

    public override StateMachine.State Step()
    {
        Character character = av.character;

        character.groundNominalVelocity = av.GetGroundVelocity();
        character.groundAcceleration = av.GetGroundAcceleration();
        character.groundDeceleration = av.GetGroundDeceleration();
        character.airNominalVelocity = av.GetAirVelocity();
        character.airAcceleration = av.GetAirAcceleration();
        character.airDeceleration = av.GetAirDeceleration();
        character.fallAcceleration = av.GetGravity();
        character.fallVelocityLimit = av.GetMaxFallVelocity();

        return this;
    }

    // Walks ahead, turning back at walls, and at pits unless it may drop
    protected void Walk(bool mayDrop)
    {
        Character character = av.character;

        if (character.IsFacingWall() || (!mayDrop && character.IsFacingPit()))
        {
            character.direction = !character.direction;
        }
        character.SetHorizontalMove(1.0f);
    }

    // The ladders beside the character as it starts walking are those it comes from: it does not take them back
    protected void PassLadders()
    {
        _passedLadderBehind = av.character.ladderBehind;
        _passedLadderBelow = av.character.ladderBelow;
    }

    // Once per ladder met, centred on it: up and/or down as asked, or null to walk on
    protected StateMachine.State TakeLadder(IMoveLadderTrait trait, bool up, bool down)
    {
        Character character = trait.character;
        float tolerance = trait.GetLadderTolerance();

        Collider2D behind = character.HasLadderBehind(tolerance) ? character.ladderBehind : null;
        Collider2D below = character.HasLadderBellow(tolerance) ? character.ladderBelow : null;

        if (behind == null && below == null)
        {
            _passedLadderBehind = null;
            _passedLadderBelow = null;
            return null;
        }

        if (IsPassed(behind) || IsPassed(below))
            return null;

        _passedLadderBehind = behind;
        _passedLadderBelow = below;

        if (up && behind != null)
            return trait.AscendingLadder(behind);
        if (down && below != null)
            return trait.DescendingLadder(below);
        return null;
    }

    private bool IsPassed(Collider2D ladder)
    {
        return ladder != null && (ladder == _passedLadderBehind || ladder == _passedLadderBelow);
    }

    // Climbs the ladder held, on to the next one in line, then walks again from its end
    protected StateMachine.State Climb(IMoveLadderTrait trait, bool up)
    {
        Character character = trait.character;
        Collider2D ladder = character.ladder;

        // The ladder is gone (a player's ladder disappears)
        if (ladder == null)
            return trait.Moving();

        float endY = up ? ladder.bounds.max.y + character.extents.y + 0.01f : ladder.bounds.min.y + character.extents.y + 0.01f;
        Vector2 position = character.position;

        if (Mathf.Approximately(position.y, endY))
        {
            Collider2D next = up ? character.ladderBehind : character.ladderBelow;
            if (next != null && next != ladder)
            {
                character.ReleaseLadder();
                character.GrabbLadder(next);
                return this;
            }

            if (up)
                character.direction = trait.GetLadderTopDirection();
            return trait.Moving();
        }

        position.y = Mathf.MoveTowards(position.y, endY, trait.GetLadderVelocity() * Time.fixedDeltaTime);
        character.KinematicMove(position, false);
        return this;
    }
}
