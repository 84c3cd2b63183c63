/*
 * Drives the game-over screen. On start it locks input and shows one or two crying player
 * portraits, depending on the player count. Kick then unlocks time and input, selects the retry
 * button, and starts the music. The retry and return-to-menu buttons switch a state machine,
 * stepped in FixedUpdate, into a timed state that plays the portraits' animations and then loads
 * the first level or the title screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GameOver : PeldariaBehaviour, IRoot, IUIRoot
{
    public AudioClip music;
    public float retryTime;
    public float menuTime;
    public float playerImageSpacing;

    // Retry sound
    public AudioClip continueSound;
    public float secondSoundDelay;

    PlayerImage _playerImage1;
    PlayerImage _playerImage2;
   
    AudioSource _audioSource;
    /// <summary>
    /// Stepped only in FixedUpdate, so the states time themselves with Time.fixedTime.
    /// </summary>
    StateMachine _stateMachine;
    StateMachine.State _retryState;
    StateMachine.State _menuState;

    /// <summary>
    /// True from OnStart until Kick, and again once a retry or menu choice is made, so the screen
    /// reports itself locked while a transition is pending.
    /// </summary>
    bool _locked;

    public bool locked
    {
        get { return _locked; }
    }


    protected override void Awake()
    {
        base.Awake();

        _playerImage1 = GetChildComponent<PlayerImage>("Canvas/PlayerImage1");
        _playerImage2 = GetChildComponent<PlayerImage>("Canvas/PlayerImage2");

        _audioSource = GetComponent<AudioSource>();

        _stateMachine = new StateMachine();
        _retryState = new RetryState(this);
        _menuState = new MenuState(this);
    }

    protected override void OnStart()
    {
        base.OnStart();

        _locked = true;
        BossLevel.Reset();

        int nb = GameManager.instance.GetNbPlayer();
        if (nb == 1)
        {
            _playerImage1.gameObject.SetActive(true);
            _playerImage2.gameObject.SetActive(false);

            // A single player is centered. With two players, a spacing of 200 places them at x =
            // -100 and x = 100.
            _playerImage1.Move(0);
        }
        else
        {
            _playerImage1.gameObject.SetActive(true);
            _playerImage2.gameObject.SetActive(true);

            _playerImage1.Move(-playerImageSpacing / 2);
            _playerImage2.Move(playerImageSpacing / 2);
        }

        // Called on both images even when only one is shown, because PlayerImage ignores these
        // calls while inactive.
        _playerImage1.Cry();
        _playerImage2.Cry();
        _playerImage1.LightOn();
        _playerImage2.LightOn();
    }


    void FixedUpdate()
    {
        _stateMachine.Step();
    }

    // IRoot:

    public void PreKick()
    {
        Gradient2DRenderer.enable = false;
    }

    public void Kick()
    {
		TimeManager.instance.locked = false;
        _locked = false;

        // Hack to make sure everything is in order.
        GameObject retryButton = GetChild("Canvas/RetryButton");
        EventSystem.current.SetSelectedGameObject(retryButton);
        EventSystem.current.firstSelectedGameObject = retryButton;

        // No intro clip and no fade are passed, so the music starts on its loop at once.
        if(music != null)
            MusicManager.instance.Play(null, music, 0);
    }

    public void Halt()
    {
        MusicManager.instance.Stop(MenuSoundManager.instance.fadeTime);
        // Clearing the state stops any pending retry or menu timer.
        _stateMachine.SetState(null);
    }

    // Callbacks

    public void OnRetryClicked()
    {
        _stateMachine.SetState(_retryState);
    }

    public void OnReturnToMenuClicked()
    {
        _stateMachine.SetState(_menuState);
    }


    GameObject IRoot.gameObject
    {
        get { return this.gameObject; }
    }

    Transform IRoot.transform
    {
        get { return this.transform; }
    }


    GameObject IUIRoot.gameObject
    {
        get { return this.gameObject; }
    }



    // RetryState ----------------------------------------------------------

    class RetryState : StateMachine.State
    {
        GameOver self;
        float _endTime;

        public RetryState(GameOver s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            // The victory animation and continue sound play for retryTime seconds before the level
            // reloads.
            _endTime = Time.fixedTime + self.retryTime;
            self._locked = true;
            self._playerImage1.Victory();
            self._playerImage2.Victory();

            self._audioSource.PlayOneShot(self.continueSound);
            MusicManager.instance.Stop(MenuSoundManager.instance.fadeTime);
        }

        public override StateMachine.State Step()
        {
            if (Time.fixedTime >= _endTime)
            {
                // Counts the continue and resets all players before reloading the first level.
                GameManager.instance.nbContinue++;
                GameManager.instance.ResetAllPlayers();
                GameManager.instance.GoToLevel(GameManager.instance.firstLevel);

                Achievement.Unlock("ACH_ENCORE");

                return null;
            }

            return this;
        }
    }


    // MenuState ----------------------------------------------------------

    class MenuState : StateMachine.State
    {
        GameOver self;
        float _endTime;

        public MenuState(GameOver s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            _endTime = Time.fixedTime + self.menuTime;
            self._locked = true;
            // The first portrait's death sound plays at once and the second one's after
            // secondSoundDelay, so the two sounds don't overlap.
            self._playerImage1.Death(0);
            self._playerImage2.Death(self.secondSoundDelay);
        }

        public override StateMachine.State Step()
        {
            if (Time.fixedTime >= _endTime)
            {
                GameManager.instance.GoToTitle();
                return null;
            }

            return this;
        }
    }
}
