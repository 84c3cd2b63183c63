/*
 * Runs one State at a time. SetState switches from outside, calling OnInterrupt then OnExit on the
 * old state and OnEnter on the new one. Step asks the current state for its successor and follows
 * chained transitions within one call; a state that returns itself stays, and null leaves the
 * machine with no state. CoroutineState turns an iterator into a state whose yielded values name
 * the next state.
 */
using System.Collections;

public class StateMachine
{
    public abstract class State
    {
        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void OnInterrupt()
        {
        }

        public abstract State Step();
    }

    public abstract class CoroutineState : State
    {
        private IEnumerator _coroutine;

        public abstract IEnumerator Coroutine();

        public override void OnEnter()
        {
            _coroutine = Coroutine();
        }

        public override void OnExit()
        {
            _coroutine = null;
        }

        public override State Step()
        {
            // A finished iterator, or one that was never entered, ends the state with null;
            // yielding null or a value that is not a State does the same.
            if (_coroutine == null || !_coroutine.MoveNext())
                return null;
            return _coroutine.Current as State;
        }
    }

    // Transitions followed by a single Step, so that states bouncing on each other cannot hang a frame
    const int maxTransitions = 8;

    private State _state;

    public State GetState()
    {
        return _state;
    }

    public void SetState(State s)
    {
        // Setting the current state again does nothing, so that state is not exited and
        // re-entered.
        if (s == _state)
            return;

        State previous = _state;
        if (previous != null)
        {
            previous.OnInterrupt();
            previous.OnExit();
        }

        _state = s;
        if (s != null)
            s.OnEnter();
    }

    public void Step()
    {
        for (int i = 0; i < maxTransitions && _state != null; ++i)
        {
            State current = _state;
            State next = current.Step();

            // The state was changed from outside while it was stepping
            if (_state != current || next == current)
                return;

            current.OnExit();
            _state = next;
            if (next != null)
                next.OnEnter();
        }
    }
}
