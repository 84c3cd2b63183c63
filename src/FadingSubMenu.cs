/*
 * Shows and hides a submenu with full-screen fades only, through a state machine stepped in
 * Update. SHOWING snaps the fader to covered and fades it out, waiting until the fader reports
 * HIDDEN before moving to _workState; leaving snaps it clear and fades it in, waiting for SHOWN
 * before the menu records HIDDEN and deactivates. Setting SHOWN or HIDDEN directly skips the
 * fades.
 */
using UnityEngine;

public class FadingSubMenu : SubMenu
{
    protected StateMachine _stateMachine;
    protected FadeEnterState _enterState;
    protected FadeExitState _exitState;
    protected StateMachine.State _workState;

    public override UIState state
    {
        set
        {
            // Assigning the current state again does nothing, so a running fade is not restarted.
            if (state == value)
            {
                return;
            }
            SetState(value);

            if (value == UIState.SHOWN || value == UIState.SHOWING)
            {
                gameObject.SetActive(true);
                if (value == UIState.SHOWN)
                {
                    _stateMachine.SetState(_workState);
                }
                else
                {
                    _stateMachine.SetState(_enterState);
                }
            }
            else if (value == UIState.HIDDEN)
            {
                gameObject.SetActive(false);
            }
            else
            {
                // Any value other than SHOWN, SHOWING or HIDDEN starts the fade-out.
                _stateMachine.SetState(_exitState);
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();

        _stateMachine = new StateMachine();

        _enterState = new FadeEnterState(this);
        _exitState = new FadeExitState(this);
    }

    protected virtual void Update()
    {
        _stateMachine.Step();
    }

    public class FadeEnterState : StateMachine.State
    {
        private FadingSubMenu self;

        public FadeEnterState(FadingSubMenu s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            // ShowInstant before Hide makes the fade-out always start from a fully covered screen.
            Fader.instance.ShowInstant();
            Fader.instance.Hide();
        }
        public override StateMachine.State Step()
        {
            if (Fader.instance.state == UIState.HIDDEN)
            {
                return self._workState;
            }
            return this;
        }

        public override void OnExit()
        {
            self.SetState(UIState.SHOWN);
        }
    }

    public class FadeExitState : StateMachine.State
    {
        private FadingSubMenu self;

        public FadeExitState(FadingSubMenu s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            Fader.instance.HideInstant();
            Fader.instance.Show();
        }
        public override StateMachine.State Step()
        {
            if (Fader.instance.state == UIState.SHOWN)
            {
                // Returning null leaves no idle state; OnExit then marks the menu HIDDEN and
                // deactivates it.
                return null;
            }
            return this;
        }

        public override void OnExit()
        {
            self.SetState(UIState.HIDDEN);
            self.gameObject.SetActive(false);
        }
    }
}
