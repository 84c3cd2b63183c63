/*
 * Wires a random walker onto the ladder-capable base trait. It makes RandomMoveState the
 * character's return state and hands back prebuilt ladder states with the collider stored on them.
 * The ladder-top direction comes from Rand.Bool() and does not consult players.
 */
using UnityEngine;

public class RandomMoveTrait : BaseMoveLadderTrait
{
    protected RandomMoveState _moveState;
    protected LadderUpState _ladderUpState;
    protected LadderDownState _ladderDownState;

    protected override void Awake()
    {
        base.Awake();
        _moveState = new RandomMoveState(this);
        _ladderUpState = new LadderUpState(this);
        _ladderDownState = new LadderDownState(this);
    }

    protected override void OnStart()
    {
        base.OnStart();
        // dontTurn is set in OnStart, after base.OnStart, before the move state first runs.
        _moveState.dontTurn = true;
        character.returnState = _moveState;
    }

    public override StateMachine.State Moving()
    {
        return _moveState;
    }

    public override StateMachine.State AscendingLadder(Collider2D ladder)
    {
        _ladderUpState.ladder = ladder;
        return _ladderUpState;
    }

    public override StateMachine.State DescendingLadder(Collider2D ladder)
    {
        _ladderDownState.ladder = ladder;
        return _ladderDownState;
    }

    public override bool GetLadderTopDirection()
    {
        return Rand.Bool();
    }
}
