/*
 * Runs the main menu with its six buttons and drives how the menu enters and leaves. The state
 * setter picks the transition: a fade when the global fader is covering the screen or the next
 * menu is a FadingSubMenu, and otherwise a staggered per-button animation. Update steps the
 * machine each frame, but the animated states time themselves with Time.fixedTime. The _maintain
 * flag keeps the highlighted button's animation from fading while the quit dialog is open or a
 * fade exit runs. Button callbacks play highlight animations, set up the game for story mode, or
 * open the sub menus.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class MainMenu : SubMenu
{
    public MenuMusics musics;

    private Animator animator;
    /// <summary>
    /// Fixed order, from Story down to Quit; the animated states show the buttons in this order and
    /// hide them in reverse.
    /// </summary>
    protected IMenuElement[] _buttons;

    protected StateMachine _stateMachine;
    protected FadeEnterState _fadingEnterState;
    protected FadeExitState _fadingExitState;
    protected AnimatedEnterState _animatedEnterState;
    protected AnimatedExitState _animatedExitState;
    protected StateMachine.State _workState;
    protected StateMachine.State _quitState;

    /// <summary>
    /// When true, deselecting a button does not play the Fade animation.
    /// </summary>
    protected bool _maintain;

    public float showTime = 1.0f;
    public float hideTime = 1.0f;

    /// <summary>
    /// Computed once; it is the lookup key for the translated quit question.
    /// </summary>
    static ulong quitQuestionHash = FNV.Hash("QUIT_CONFIRMATION");


    public override UIState state
    {
        set
        {
            // Setting the same state again does nothing, so no transition is restarted.
            if (this.state != value)
            {
                SetState(value);
                if (value == UIState.SHOWN || value == UIState.SHOWING)
                {
                    gameObject.SetActive(true);
                    // SHOWN skips straight to the work state. SHOWING fades in if the fader
                    // currently covers the screen, and otherwise animates the buttons in.
                    if (value == UIState.SHOWN)
                        _stateMachine.SetState(_workState);
                    else if (Fader.instance.state == UIState.SHOWN)
                        _stateMachine.SetState(_fadingEnterState);
                    else
                        _stateMachine.SetState(_animatedEnterState);
                }
                else if (value == UIState.HIDDEN)
                    gameObject.SetActive(false);
                else {
                    // Any other value (neither shown, showing nor hidden) starts an exit, which
                    // fades if the next menu is a FadingSubMenu and animates the buttons out
                    // otherwise.
                    if (manager.nextMenu is FadingSubMenu)
                        _stateMachine.SetState(_fadingExitState);
                    else
                        _stateMachine.SetState(_animatedExitState);
                }
            }
        }
    }


    protected override void Awake()
    {
        base.Awake();

        animator = GetComponent<Animator>();

        _buttons = new IMenuElement[6];
        _buttons[0] = GetChildComponent<IMenuElement>("Story");
        _buttons[1] = GetChildComponent<IMenuElement>("Versus");
        _buttons[2] = GetChildComponent<IMenuElement>("Parameters");
        _buttons[3] = GetChildComponent<IMenuElement>("HowToPlay");
        _buttons[4] = GetChildComponent<IMenuElement>("Extra");
        _buttons[5] = GetChildComponent<IMenuElement>("Quit");

        _stateMachine      = new StateMachine();
        _fadingEnterState  = new FadeEnterState(this);
        _fadingExitState   = new FadeExitState(this);
        _animatedEnterState = new AnimatedEnterState(this);
        _animatedExitState  = new AnimatedExitState(this);
        _workState         = new WorkState();
        _quitState         = new QuitState();
    }

    override protected void OnStart()
    {
		base.OnStart();

        _helper.autoController = true;
        _helper.showKeyboard = false;
        _helper.showValidate = true;
        _helper.showBack = false;
        _helper.showKeyboard = false;
        _helper.showStartGame = false;
        _helper.showWaitingPlayer = false;

        _maintain = false;
        // The menu's input follows the controller GameManager holds as the initial one.
        InputModule.instance.controller = GameManager.instance.initialController;

        if(musics.menuLoop != null)
            MusicManager.instance.Play(musics.menuIntro, musics.menuLoop, MenuSoundManager.instance.fadeTime);
    }

    protected void OnDisable()
    {
        // This avoid a bug when entering a sub menu with a menu item selected,
        // returning to the menu and going back to the selected item.
        _maintain = false;
    }

    void Update()
    {
        _stateMachine.Step();
    }


    public void OnButtonDeselected()
    {
        if (!_maintain)
            animator.Play("Fade");
    }


    public void OnStorySelected()
    {
        animator.Play("Story");
    }

    public void OnStorySubmitted()
    {
        GameManager.instance.playMode = PlayMode.COOP;
        GameManager.instance.firstLevel = 0;

        GameManager.instance.playDuration = 0;
        GameManager.instance.superPowerAllowed = true;
        GameManager.instance.enemySpawnEnabled = true;

        // Story mode starts with the coop life count, 0 play time, super powers and enemy spawns
        // on, and always at level 0.
        GameManager.instance.initialNbLife = GameManager.instance.nbLifeCoop;

        MenuSoundManager.instance.Play(MenuSound.VALIDATE);
        // CharaSelect is entered as a root menu, not as a sub menu.
        manager.EnterRootMenu(GetSibling("CharaSelect").GetComponent<SubMenu>(), false);
    }


    public void OnVersusSelected()
    {
        animator.Play("Versus");
    }

    public void OnVersusSubmitted()
    {
        manager.EnterSubMenu(GetSibling("VersusMenu").GetComponent<SubMenu>());
    }


    public void OnOptionsSelected()
    {
        animator.Play("Options");
    }

    public void OnOptionsSubmitted()
    {
        manager.EnterSubMenu(GetSibling("Parameters").GetComponent<SubMenu>());
    }


    public void OnHowToPlaySelected()
    {
        animator.Play("HowTo");
    }

    public void OnHowToPlaySubmitted()
    {
        manager.EnterSubMenu(GetSibling("HowToPlay").GetComponent<SubMenu>());
    }


    public void OnExtraSelected()
    {
        animator.Play("Extra");
    }

    public void OnExtraSubmitted()
    {
        manager.EnterSubMenu(GetSibling("Extra").GetComponent<SubMenu>());
    }


    public void OnCreditSubmitted()
    {
        GameManager.instance.GoToCredits(true);
    }


    public void OnClearAchievements()
    {
        Achievement.Clear();
    }


    public void OnExitSelected()
    {
        animator.Play("Quit");
    }

    public void OnExitSubmitted()
    {
        _maintain = true;
        // The dialog text falls back to the given string if no translation is found for the hash.
        // Quit or DontQuit is called back depending on the answer.
        ModalDialog.instance.Confirm(Translator.GetTranslation(quitQuestionHash, "!!!QUIT CONFIRMATION!!!"), Quit, DontQuit, 0f);
    }

    void Quit()
    {
        // Locking first keeps the menu from taking input during the quit delay.
        locked = true;
        _stateMachine.SetState(_quitState);
    }

    void DontQuit()
    {
        _maintain = false;
    }


    // AnimatedEnterState --------------------------------------------------

    public class AnimatedEnterState : StateMachine.State
    {
        MainMenu self;
        int _i;
        float _endTime;

        public AnimatedEnterState(MainMenu s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            // Starting at the current time makes the first button appear on the first step.
            _endTime = Time.fixedTime;

            _i = 0;
            for (int i = 0; i < self._buttons.Length; i++)
                self._buttons[i].gameObject.SetActive(false);
        }

        public override StateMachine.State Step()
        {
            if (Time.fixedTime >= _endTime)
            {
                if (_i == self._buttons.Length)
                    return self._workState;

                self._buttons[_i].gameObject.SetActive(true);
                self._buttons[_i].Appear();

                // Buttons appear at equal intervals. With showTime 1.0 and six buttons, one
                // appears about every 0.167 s, and the step due after the sixth moves to the work
                // state.
                _endTime += self.showTime / self._buttons.Length;
                _i++;
            }

            return this;
        }

        public override void OnExit()
        {
            // Runs when the state machine leaves this state for the work state, marking the menu
            // fully shown.
            self.SetState(UIState.SHOWN);
        }
    }


    // AnimatedExitState -----------------------------------------------------

    public class AnimatedExitState : StateMachine.State
    {
        MainMenu self;
        int _i;
        float _endTime;

        public AnimatedExitState(MainMenu s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            // We unselect the current element to avoid animation conflicts.
            EventSystem.current.SetSelectedGameObject(null);

            _endTime = Time.fixedTime;
            // Counts down from the last button, so buttons leave in the reverse of their entry
            // order.
            _i = self._buttons.Length - 1;
        }

        public override StateMachine.State Step()
        {
            if (Time.fixedTime >= _endTime)
            {
                // Once every button has been told to disappear, returning null ends the machine
                // and OnExit hides the menu object.
                if (_i < 0)
                    return null;

                self._buttons[_i].Disappear();

                _endTime += self.hideTime / self._buttons.Length;
                _i--;
            }

            return this;
        }

        public override void OnExit()
        {
            self.SetState(UIState.HIDDEN);
            self.gameObject.SetActive(false);
        }
    }


    // FadingEnterState ----------------------------------------------------

    public class FadeEnterState : StateMachine.State
    {
        MainMenu self;

        public FadeEnterState(MainMenu s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            // Buttons are reset to their normal look at once, since the fader hides the screen
            // while it clears.
            for (int i = 0; i < self._buttons.Length; i++)
                self._buttons[i].Normal();

            // Snapping the fader to shown first makes the fade-out always start from a fully
            // covered screen.
            Fader.instance.ShowInstant();
            Fader.instance.Hide();
        }

        public override StateMachine.State Step()
        {
            if (Fader.instance.state == UIState.HIDDEN)
                return self._workState;

            return this;
        }

        public override void OnExit()
        {
            self.SetState(UIState.SHOWN);
        }
    }


    // FadingExitState -----------------------------------------------------

    public class FadeExitState : StateMachine.State
    {
        MainMenu self;

        public FadeExitState(MainMenu s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            // Keeps the selected button's animation in place while the screen fades to cover.
            self._maintain = true;
            Fader.instance.HideInstant();
            Fader.instance.Show();
        }

        public override StateMachine.State Step()
        {
            // Ends when the fader fully covers the screen; OnExit then deactivates the menu behind
            // it.
            if (Fader.instance.state == UIState.SHOWN)
                return null;

            return this;
        }

        public override void OnExit()
        {
            self._maintain = false;
            self.SetState(UIState.HIDDEN);
            self.gameObject.SetActive(false);
        }
    }


    // WorkState --------------------------------------------------------

    class WorkState : StateMachine.State
    {
        /// <summary>
        /// Idle state; buttons work through their own callbacks while it runs.
        /// </summary>
        public override StateMachine.State Step()
        {
            return this;
        }
    }


    // QuitState ------------------------------------------------------

    public class QuitState : StateMachine.State
    {
        float _endTime;

        public override void OnEnter()
        {
            // A fixed half-second delay, measured in Time.time, before the application quits.
            _endTime = Time.time + 0.5f;
        }

        public override StateMachine.State Step()
        {
            // The state never leaves, so Application.Quit is called on every step after the delay.
            if (Time.time >= _endTime)
                Application.Quit();

            return this;
        }
    }
}
