/*
 * A pause menu that a controller bound to a player opens with MENU. It pauses time and audio and
 * routes menu input to that controller only. Closing is scheduled through _toBeClosed and runs a
 * frame later from Update. In coop, at the root menu, it tracks an eight-step directional
 * sequence. A cancel after the full sequence plays the "Neko" animation. When cheatAnimationTime
 * runs out, it grants lives, sets hasCheat, unlocks an achievement and closes. The locked property
 * stays true while closing or animating, which holds off input handling.
 */
using PeldariaLib;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class InGameMenu : MultiMenu {
    /// <summary>
    /// Each step can be matched by the left stick or by the button, through CheatButtonWentDown.
    /// </summary>
    private static readonly GameButton[] _cheatSequence = {
        GameButton.UP,
        GameButton.DOWN,
        GameButton.RIGHT,
        GameButton.LEFT,
        GameButton.UP,
        GameButton.DOWN,
        GameButton.RIGHT,
        GameButton.LEFT
    };

    private static ulong returnToMenuQuestionHash = FNV.Hash("RETURN_TO_MENU_CONFIRMATION");

	public float cheatAnimationTime;

    private Animator animator;
    private GameObject canvas;
    private SubMenu pauseMenu;
    private MenuHelper helper;
    private AudioSource nekoSound;

    /// <summary>
    /// -1 means the menu is closed; otherwise this is the controller that opened it.
    /// </summary>
    private int _controller;
    /// <summary>
    /// The frame on which CloseMenu will run, or -1 if no close is pending.
    /// </summary>
    private int _toBeClosed;
    /// <summary>
    /// The number of sequence steps matched so far. It equals the sequence length when the cancel
    /// reward is armed.
    /// </summary>
    private int _cheatSequenceIndex;
    private float _cheatAnimationRemainingTime;

    protected override void Awake() {
        base.Awake();
        animator = GetComponent<Animator>();
        canvas = GetChild("MenuCanvas");
        pauseMenu = GetChildComponent<SubMenu>("MenuCanvas/PauseMenu");
        helper = GetChildComponent<MenuHelper>("MenuCanvas/Helper");
        nekoSound = GetChildComponent<AudioSource>("MenuCanvas/Neko");
        // Lets this sound play even though OpenMenu sets AudioListener.pause.
        nekoSound.ignoreListenerPause = true;
    }

    /// <summary>
    /// While a close is pending, this stays true, so the opening check in Update is skipped on
    /// frames where the MENU press that closed the menu still registers.
    /// </summary>
    public override bool locked {
        get {
            return base.locked || _toBeClosed >= 0 || _cheatAnimationRemainingTime > 0f;
        }
    }

    private void OpenMenu(int controller, int player) {
        _controller = controller;
        TimeManager.instance.paused = true;
        AudioListener.pause = true;
        InputModule.instance.controller = _controller;
        InputDisplay.controller = _controller;
        canvas.SetActive(true);
        EnterRootMenu(pauseMenu, false);
        helper.autoController = false;
        helper.controller = controller;
        _cheatSequenceIndex = 0;
        _cheatAnimationRemainingTime = 0f;
        MenuSoundManager.instance.Play(MenuSound.VALIDATE);
    }

    /// <summary>
    /// CloseMenu undoes OpenMenu. Clearing _toBeClosed first stops locked from blocking the next
    /// frame.
    /// </summary>
    private void CloseMenu() {
        _toBeClosed = -1;
        InputModule.instance.controller = -1;
        ExitMenu(true);
        _controller = -1;
        canvas.SetActive(false);
        MenuSoundManager.instance.Play(MenuSound.BACK);
        TimeManager.instance.paused = false;
        AudioListener.pause = false;
    }

    /// <summary>
    /// A direction also counts when the left stick crosses in that direction. Otherwise, and for
    /// any other button, the plain button press decides.
    /// </summary>
    private bool CheatButtonWentDown(GameButton button) {
        switch (button) {
            case GameButton.UP:
                if (InputManager.instance.AxisWentUp(_controller, GameAxis.LEFT_Y)) {
                    return true;
                }
                break;
            case GameButton.DOWN:
                if (InputManager.instance.AxisWentDown(_controller, GameAxis.LEFT_Y)) {
                    return true;
                }
                break;
            case GameButton.RIGHT:
                if (InputManager.instance.AxisWentRight(_controller, GameAxis.LEFT_X)) {
                    return true;
                }
                break;
            case GameButton.LEFT:
                if (InputManager.instance.AxisWentLeft(_controller, GameAxis.LEFT_X)) {
                    return true;
                }
                break;
        }

        return InputManager.instance.ButtonWentDown(_controller, button);
    }

    protected override void OnStart() {
        base.OnStart();
        canvas.SetActive(false);
        _controller = -1;
        _toBeClosed = -1;
    }

    /// <summary>
    /// Unpausing here means disabling the menu while it is open doesn't leave time and audio
    /// stopped.
    /// </summary>
    protected override void OnDisable() {
        base.OnDisable();

        TimeManager.instance.paused = false;
        AudioListener.pause = false;
    }

    protected override void Update() {
        if (_cheatAnimationRemainingTime > 0f) {
            // Counts down in unscaled time, clamped at 0. The reward fires once on the frame the
            // timer reaches zero, and the branch is skipped after that.
            _cheatAnimationRemainingTime = Mathf.Max(_cheatAnimationRemainingTime - Time.unscaledDeltaTime, 0f);
            if (Mathf.Approximately(_cheatAnimationRemainingTime, 0f)) {
                GameManager.instance.GrantLife(999);
                GameManager.instance.hasCheat = true;
                _toBeClosed = Time.frameCount + 1;
                _controller = -1;
                Achievement.Unlock("ACH_LCODE");
            }
        }
        else if (!locked) {
            // No menu is open: only a MENU press from a controller that GameManager maps to a
            // player opens it.
            if (_controller < 0) {
                int button = InputManager.instance.AnyButtonWentDown(GameButton.MENU);
                if (button >= 0) {
                    int player = GameManager.instance.GetPlayerUsingController(button);
                    if (player >= 0) {
                        OpenMenu(button, player);
                    }
                }
            } else {
                if (InputManager.instance.ButtonWentDown(_controller, GameButton.MENU)) {
                    _toBeClosed = Time.frameCount + 1;
                    _controller = -1;
                }

                // Progress is kept only at the root menu in coop. Any other situation resets it.
                if (_controller >= 0 && stackCount == 0 && GameManager.instance.playMode == PlayMode.COOP) {
                    // Only frames with input from this controller are judged, so idle frames don't
                    // break the sequence.
                    if (InputManager.instance.AnyAnyButtonOrAxisChanged(_controller)) {
                        // Once the sequence is complete, any input other than CANCEL resets it.
                        // CANCEL itself is handled in OnCancel.
                        if (_cheatSequenceIndex >= _cheatSequence.Length) {
                            if (!InputManager.instance.ButtonWentDown(_controller, GameButton.CANCEL)) {
                                _cheatSequenceIndex = 0;
                            }
                        }
                        else if (CheatButtonWentDown(_cheatSequence[_cheatSequenceIndex])) {
                            _cheatSequenceIndex++;
                        } else {
                            _cheatSequenceIndex = 0;
                        }
                    }
                } else {
                    _cheatSequenceIndex = 0;
                }
            }
        }

        // The scheduled close runs before base.Update, so the base menu updates with the canvas
        // already hidden.
        if (_toBeClosed >= 0 && Time.frameCount >= _toBeClosed) {
            CloseMenu();
        }

        base.Update();
    }

    /// <summary>
    /// At the root menu, going back schedules closing the pause menu instead of popping a submenu.
    /// </summary>
    public override bool ReturnFromSubMenu() {
        if (stackCount == 0) {
            _toBeClosed = Time.frameCount + 1;
            return true;
        } else {
            return base.ReturnFromSubMenu();
        }
    }

    /// <summary>
    /// Ignored while the canvas is hidden. With the full sequence entered, the cancel starts the
    /// animation and is consumed instead of going back.
    /// </summary>
    public override void OnCancel(BaseEventData evt) {
        if (!canvas.activeInHierarchy) {
            return;
        }

        if (_cheatSequenceIndex == _cheatSequence.Length) {
            animator.Play("Neko");
			_cheatAnimationRemainingTime = cheatAnimationTime;
            evt.Use();
            return;
        }

        base.OnCancel(evt);
    }

    public void OnReturnToGameClicked() {
        ReturnFromSubMenu();
    }

    public void OnReturnToTitleClicked() {
        // Asks for confirmation with the translated question, falling back to the bracketed key,
        // and calls ReturnToTitle only if confirmed.
        ModalDialog.instance.Confirm(Translator.GetTranslation(returnToMenuQuestionHash, "!!!RETURN_TO_MENU_CONFIRMATION!!!"), new UnityAction(ReturnToTitle), null, 0f);
    }

    /// <summary>
    /// Time stays paused during the transition. The current menu controller becomes the title
    /// screen's initial controller, and the music fades over the menu fade time.
    /// </summary>
    private void ReturnToTitle() {
        TimeManager.instance.paused = true;
        GameManager.instance.initialController = InputModule.instance.controller;
        MusicManager.instance.Stop(MenuSoundManager.instance.fadeTime);
        GameManager.instance.GoToTitle();
    }

    public void PlayNekoSound() {
        nekoSound.Play();
    }
}
