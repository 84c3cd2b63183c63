/*
 * Movement trait that uses a single CycleMoveState. That state is both the actor's returnState and
 * the answer to every Moving call.
 */
using UnityEngine;

public class CycleMoveTrait : BaseMoveTrait {
    protected CycleMoveState _moveState;

    protected override void Awake() {
        base.Awake();

        _moveState = new CycleMoveState(this);
    }

    protected override void OnStart() {
        base.OnStart();
        // returnState is set in OnStart rather than Awake. The character reference is used here,
        // after base.OnStart has run.
        character.returnState = _moveState;
    }

    public override StateMachine.State Moving() {
        return _moveState;
    }
}
