/*
 * Runs a submenu's show and hide transitions through a state machine stepped once per Update.
 * Setting state picks one of four transition states: a fade when the screen fader is involved,
 * otherwise per-element Appear/Disappear animations timed by showTime and hideTime. Each
 * transition state holds the owning menu and, when its timer or the fader finishes, returns
 * _workState or null from Step; its OnExit then records SHOWN or HIDDEN and deactivates objects as
 * needed. _workState is the idle state the enter transitions hand over to.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AnimatedSubMenu : SubMenu
{
    /// <summary>
    /// Seconds of unscaled time the enter animation runs before handing over to _workState;
    /// FlipState uses it for its second half and hideTime for its first.
    /// </summary>
    public float showTime = 1f;
    public float hideTime = 1f;

    /// <summary>
    /// Gathered once in Awake, so menu elements added under this object later are not animated.
    /// </summary>
    protected IMenuElement[] _elements;
    protected StateMachine _stateMachine;
    protected FadeEnterState _fadingEnterState;
    protected FadeExitState _fadingExitState;
    protected AnimatedEnterState _animatedEnterState;
    protected AnimatedExitState _animatedExitState;
    protected StateMachine.State _workState;

    public override UIState state
    {
        set
        {
            // Assigning the current state again does nothing, so a transition already running is
            // not restarted.
            if (state == value)
            {
                return;
            }
            SetState(value);

            if (value == UIState.SHOWN || value == UIState.SHOWING)
            {
                gameObject.SetActive(true);
                // SHOWN goes straight to the idle state with the header text set; SHOWING runs an
                // enter transition first.
                if (value == UIState.SHOWN)
                {
                    _header.SetText(menuName);

                    _stateMachine.SetState(_workState);
                }
                else
                {
                    // If the fader currently covers the screen, the menu is revealed by fading the
                    // fader away instead of animating the elements.
                    if (Fader.instance.state == UIState.SHOWN)
                    {
                        _stateMachine.SetState(_fadingEnterState);
                    }
                    else
                    {
                        _stateMachine.SetState(_animatedEnterState);
                    }
                }
            }
            else if (value == UIState.HIDDEN)
            {
                gameObject.SetActive(false);
            }
            else
            {
                // Any value other than SHOWN, SHOWING or HIDDEN is treated as leaving; a fade-out
                // is used only when the menu coming next is a FadingSubMenu.
                if (manager.nextMenu is FadingSubMenu)
                {
                    _stateMachine.SetState(_fadingExitState);
                }
                else
                {
                    _stateMachine.SetState(_animatedExitState);
                }
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();

        _elements = GetComponentsInChildren<IMenuElement>();
        _stateMachine = new StateMachine();

        _fadingEnterState = new FadeEnterState(this);
        _fadingExitState = new FadeExitState(this);
        _animatedEnterState = new AnimatedEnterState(this);
        _animatedExitState = new AnimatedExitState(this);
    }

    /// <summary>
    /// Unity calls Update only while this component is enabled and its GameObject active, so
    /// transitions advance only then.
    /// </summary>
    protected virtual void Update()
    {
        _stateMachine.Step();
    }

    public class AnimatedEnterState : StateMachine.State
    {
        private AnimatedSubMenu self;

        private float _endTime;

        public AnimatedEnterState(AnimatedSubMenu s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            // Unscaled time keeps the timer running when Time.timeScale is zero, such as while the
            // game is paused.
            _endTime = Time.unscaledTime + self.showTime;

            for (int i = 0; i < self._elements.Length; ++i)
            {
                self._elements[i].Appear();
            }

            // The header only animates in when it is already active in the hierarchy; an inactive
            // header is left as it is.
            if (self._header.gameObject.activeInHierarchy)
            {
                self._header.Appear();
            }
        }

        public override StateMachine.State Step()
        {
            if(Time.unscaledTime >= _endTime)
            {
                return self._workState;
            }
            return this;
        }

        public override void OnExit()
        {
            // Records SHOWN through SetState rather than the state setter above, so no new
            // transition is chosen here.
            self.SetState(UIState.SHOWN);
        }
    }

    public class AnimatedExitState : StateMachine.State
    {
        private AnimatedSubMenu self;

        private float _endTime;
        private bool _mustHideHeader;

        public AnimatedExitState(AnimatedSubMenu s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            // Clearing the selection means submit and navigation input reach no button of this
            // menu while it fades out.
            EventSystem.current.SetSelectedGameObject(null);
            _endTime = Time.unscaledTime + self.hideTime;
            for (int i = 0; i < self._elements.Length; ++i)
            {
                self._elements[i].Disappear();
            }
            // The header is left visible when the next menu is another AnimatedSubMenu; otherwise
            // it animates out and _mustHideHeader makes OnExit deactivate it.
            if (!(self.manager.nextMenu is AnimatedSubMenu) && self._header.gameObject.activeInHierarchy)
            {
                self._header.Disappear();
                _mustHideHeader = true;
            }
            else
            {
                _mustHideHeader = false;
            }
        }

        public override StateMachine.State Step()
        {
            if (Time.unscaledTime >=  _endTime)
            {
                // Returning null instead of _workState leaves no idle state to enter; OnExit below
                // then hides the menu.
                return null;
            }
            return this;
        }

        public override void OnExit()
        {
            self.SetState(UIState.HIDDEN);
            self.gameObject.SetActive(false);
            if (_mustHideHeader)
            {
                self._header.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Swaps a menu's contents in two halves: everything disappears, after hideTime OnFlip runs and
    /// everything reappears, and after hideTime plus showTime in total it returns _workState.
    /// Example: hideTime 0.5 and showTime 1 flip at +0.5 s and finish at +1.5 s. The menu stays
    /// locked and the selected object is remembered throughout.
    /// </summary>
    public class FlipState : StateMachine.State
    {
        private AnimatedSubMenu self;

        private GameObject _selected;

        private float _startTime;
        private bool _appear;

        public FlipState(AnimatedSubMenu s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            _startTime = Time.unscaledTime;
            _appear = false;
            // Saved so OnExit can reselect the same object once the contents are back.
            _selected = EventSystem.current.currentSelectedGameObject;

            for (int i = 0; i < self._elements.Length; i += 1)
            {
                self._elements[i].Disappear();
            }
            self._header.Disappear();
            self.locked = true;
        }

        public override StateMachine.State Step()
        {
            // _appear makes this midpoint branch run only once per flip.
            if(!_appear && Time.unscaledTime >= _startTime + self.hideTime)
            {
                _appear = true;
                OnFlip();
                for (int i = 0; i < self._elements.Length; i += 1)
                {
                    self._elements[i].Appear();
                }
                if(self._header.gameObject.activeInHierarchy)
                {
                    self._header.Appear();
                }
            }

            if (_appear && Time.unscaledTime >=  _startTime + self.showTime + self.hideTime)
            {
                return self._workState;
            }
            return this;
        }

        /// <summary>
        /// Hook called once at the midpoint while the elements are hidden; the base version does
        /// nothing.
        /// </summary>
        public virtual void OnFlip()
        {

        }

        public override void OnExit()
        {
            EventSystem.current.SetSelectedGameObject(_selected);
            _selected = null;
            // Unlocks the menu that OnEnter locked, after the selection is restored.
            self.locked = false;
        }
    }

    public class FadeEnterState : StateMachine.State
    {
        private AnimatedSubMenu self;

        public FadeEnterState(AnimatedSubMenu s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            // Elements are set straight to Normal rather than animated, since the fader hides the
            // screen while they change.
            for (int i = 0; i < self._elements.Length; ++i)
            {
                self._elements[i].Normal();
            }
            // ShowInstant before Hide makes the fade-out always start from a fully covered screen.
            Fader.instance.ShowInstant();
            Fader.instance.Hide();
            if (!self._header.isActiveAndEnabled)
            {
                self._header.gameObject.SetActive(true);
            }
            self._header.SetText(self.menuName);
            // Sets up the helper with validate and back prompts, not left aligned, each time the
            // menu fades in.
            self._helper.gameObject.SetActive(true);
            self._helper.showValidate = true;
            self._helper.showBack = true;
            self._helper.leftAlign = false;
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
        private AnimatedSubMenu self;

        public FadeExitState(AnimatedSubMenu s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            // HideInstant before Show makes the fade always start from a clear screen.
            Fader.instance.HideInstant();
            Fader.instance.Show();
        }
        public override StateMachine.State Step()
        {
            if (Fader.instance.state == UIState.SHOWN)
            {
                return null;
            }
            return this;
        }

        public override void OnExit()
        {
            self.SetState(UIState.HIDDEN);
            self.gameObject.SetActive(false);
            // Unlike the animated exit, the header is always deactivated here.
            self._header.gameObject.SetActive(false);
        }
    }
}
