/*
 * Runs the character selection menu, where up to four players each claim a slot before a game
 * starts. Awake fetches the four slots and builds the work and start states, and OnEnable shows
 * and spaces two slots in COOP mode or four otherwise. While the work state runs, each step reads
 * START and CANCEL presses to open a slot for a new controller, start the game, or go back to the
 * main menu, and it updates the helper prompts. The start state resets the game counters, waits
 * out a delay and the save system, then loads the intro or the first level.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharaSelect : FadingSubMenu
{
    public MenuMusics musics;
    public AudioClip startSound;
    public float startTime;

    /// <summary>
    /// Plays the one-shot start sound when the start state is entered.
    /// </summary>
    private AudioSource _audioSource;
    /// <summary>
    /// Always four entries, filled in Awake; in COOP mode the last two are deactivated, and every
    /// query below skips slots that are not active and enabled.
    /// </summary>
    private PlayerSelect[] _slots;

    // states
    private StartState _startState;


    protected override void Awake()
    {
        base.Awake();

        // states
        _workState = new WorkState(this);
        _startState = new StartState(this);

        // components
        _slots = new PlayerSelect[4];
        // The slots must be children with exactly these names.
        _slots[0] = GetChildComponent<PlayerSelect>("PlayerSelect1");
        _slots[1] = GetChildComponent<PlayerSelect>("PlayerSelect2");
        _slots[2] = GetChildComponent<PlayerSelect>("PlayerSelect3");
        _slots[3] = GetChildComponent<PlayerSelect>("PlayerSelect4");

        _header = GetSibling("Header").GetComponent<MenuHeader>();
        _helper = GetSibling("Helper").GetComponent<MenuHelper>();
        _audioSource = GetComponent<AudioSource>();
    }


    int nbSlot
    {
        // Number of slots shown and used: 2 in COOP mode, 4 in any other mode.
        get { return GameManager.instance.playMode == PlayMode.COOP ? 2 : 4; }
    }

    int minNbRequiredSlot
    {
        // Fewest validated slots needed before START can launch the game: 1 in COOP mode, 2
        // otherwise.
        get { return GameManager.instance.playMode == PlayMode.COOP ? 1 : 2; }
    }

    // Returns -1 if none found.
    int FindEmptySlot()
    {
        // Scans in index order, so the lowest-numbered free slot is returned.
        for (int i = 0; i < 4; i++)
            if (_slots[i].isActiveAndEnabled && !_slots[i].opened)
                return i;

        return -1;
    }

    // Returns true even if no slot is opened.
    bool AllAreValidated()
    {
        // Open slots that are not validated block the result; closed slots and hidden slots are
        // ignored.
        for (int i = 0; i < 4; i++)
            if (_slots[i].isActiveAndEnabled && _slots[i].opened && !_slots[i].validated)
                return false;

        return true;
    }

    // Returns true if no slot is opened.
    bool AllAreClosed()
    {
        // Hidden slots never count, so in COOP mode only the first two slots are checked.
        for (int i = 0; i < 4; i++)
            if (_slots[i].isActiveAndEnabled && _slots[i].opened)
                return false;

        return true;
    }

    // Returns the number of validated slot.
    int NbValidatedSlot()
    {
        int nb = 0;

        // Counts validated slots whether or not they are opened, as long as they are active.
        for (int i = 0; i < 4; i++)
            if (_slots[i].isActiveAndEnabled && _slots[i].validated)
                nb++;

        return nb;
    }

    public bool IsUsingController(int controller)
    {
        // Any active slot holding this controller counts, opened or not, which is how a second
        // START from the same controller is told apart from a new player joining.
        for (int i = 0; i < 4; i++)
            if (_slots[i].isActiveAndEnabled && _slots[i].controller == controller)
                return true;

        return false;
    }

    // Returns 0 if none available.
    public int GetAvailableCharacter()
    {
        // Character ids run from 1 to the number of names in PlayableCharacter, both ends
        // included, and 0 means none. The first id not held by any active slot wins, validated or
        // not; with four names and slots holding 1 and 3, the result is 2.
        for (int i = 1, nb = System.Enum.GetNames(typeof(PlayableCharacter)).Length; i <= nb; i++)
        {
            bool li = true;
            for (int j = 0; j < 4; j++)
            {
                if (_slots[j].isActiveAndEnabled && _slots[j].character == i)
                {
                    li = false;
                    break;
                }
            }

            if (li)
                return i;
        }

        return 0;
    }

    /// <summary>
    /// Unlike GetAvailableCharacter, a character only counts as taken here once the slot holding it
    /// is validated.
    /// </summary>
    public bool IsCharacterLocked(int character)
    {
        for (int i = 0; i < 4; i++)
            if (_slots[i].isActiveAndEnabled && _slots[i].character == character && _slots[i].validated)
                return true;

        return false;
    }


    override protected void OnEnable()
    {
        base.OnEnable();

        RectTransform canvas = GetComponent<RectTransform>();
        // Move the slots in coop mode.
        for (int i = 0; i < nbSlot; i++)
        {
            // Slots are activated again on every enable because the loop below may have hidden
            // them in an earlier visit.
            _slots[i].gameObject.SetActive(true);

            RectTransform rect = _slots[i].GetComponent<RectTransform>();
            Vector2 pos = rect.anchoredPosition;
            // Spreads the slots evenly across the canvas width. With a width of 1920, two slots
            // land at x = 640 and 1280, and four slots land at 384, 768, 1152 and 1536.
            pos.x = (i + 1) * (canvas.rect.width / (nbSlot + 1));
            rect.anchoredPosition = pos;
        }

        // Hide the unused slots.
        for (int i = nbSlot; i < 4; i++)
            _slots[i].gameObject.SetActive(false);

        _helper.autoController = false;
        _helper.showKeyboard = false;
        _helper.showValidate = false;
        _helper.showStartGame = false;
        _helper.showBack = true;
        _helper.showWaitingPlayer = true;
        
        // The music only starts when a loop clip is assigned; the intro clip is passed as it is.
        if(musics.charaSelectLoop != null)
            MusicManager.instance.Play(musics.charaSelectIntro, musics.charaSelectLoop, MenuSoundManager.instance.fadeTime);
    }


    // WorkState -----------------------------------------------------------

    class WorkState : StateMachine.State
    {
        CharaSelect self;
        /// <summary>
        /// Holds whether every slot was closed on the previous step, so that a CANCEL leaves the
        /// menu only if no slot was open before that press. OnEnter sets it to true, so CANCEL
        /// right after entering leaves at once.
        /// </summary>
        bool _wereAllClosed;

        public WorkState(CharaSelect s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            _wereAllClosed = true;
        }

        public override StateMachine.State Step()
        {
            // These three values are read before this step's input, so a slot opened by a START in
            // this step does not count toward starting until the next step.
            bool allValidated  = self.AllAreValidated();
            bool allClosed     = self.AllAreClosed();
            int nbValidated    = self.NbValidatedSlot();

            int c = InputManager.instance.AnyButtonWentDown(GameButton.START);
            if (c >= 0)
            {
                // A controller not yet in any slot joins the first free slot, and its press is
                // dropped when all shown slots are taken. A controller already in a slot asks to
                // start instead.
                if (!self.IsUsingController(c))
                {
                    int i = self.FindEmptySlot();
                    if (i >= 0)
                        self._slots[i].Open(c);
                }
                else
                {
                    // Starting needs at least one open slot, every open slot validated, and enough
                    // validated slots; with two players in versus mode, both must be open and
                    // validated.
                    if (!allClosed && allValidated && nbValidated >= self.minNbRequiredSlot)
                        return self._startState;
                }
            }

            c = InputManager.instance.AnyButtonWentDown(GameButton.CANCEL);
            if (c >= 0 && _wereAllClosed)
            {
                // Leaving goes back to MainMenu as a root menu and returns the exit state.
                self.SetState(UIState.HIDING);
                MenuSoundManager.instance.Play(MenuSound.BACK);
                self.manager.EnterRootMenu(self.GetSibling("MainMenu").GetComponent<SubMenu>(), false);
                return self._exitState;
            }

            // Stored only after the CANCEL check, so the check above always sees the previous
            // step's value.
            _wereAllClosed = allClosed;

            self._helper.showValidate = !allClosed && !allValidated;
            self._helper.showStartGame = !allClosed && allValidated && nbValidated >= self.minNbRequiredSlot;
            self._helper.showWaitingPlayer = nbValidated < self.minNbRequiredSlot;

            // The helper shows the highest controller number among the open slots. Any open slot
            // using controller 0 turns on the keyboard prompt.
            int controller = -1;
            bool keyboard = false;
            for (int i = 0; i < 4; i++)
            {
                if (self._slots[i].isActiveAndEnabled && self._slots[i].opened)
                {
                    if (self._slots[i].controller > controller)
                        controller = self._slots[i].controller;

                    if (self._slots[i].controller == 0)
                        keyboard = true;
                }
            }

            // With no open slot the helper keeps whatever controller it last showed.
            if (controller >= 0)
                self._helper.controller = controller;
            self._helper.showKeyboard = keyboard;

            return this;
        }
    }


    // StartState ----------------------------------------------------------

    class StartState : StateMachine.State
    {
        CharaSelect self;
        float _endTime;

        public StartState(CharaSelect s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            // Death and continue counts and the cheat flag are reset here, so each new game starts
            // from zero.
            GameManager.instance.nbDeath = 0;
            GameManager.instance.nbContinue = 0;
            GameManager.instance.hasCheat = false;

            self._audioSource.PlayOneShot(self.startSound);
            MusicManager.instance.Stop(MenuSoundManager.instance.fadeTime);

            // The delay uses Time.time because this menu's state machine is stepped by code that
            // is not in this file.
            _endTime = Time.time + self.startTime;
            // Locking the menu and hiding the helper stop further input and prompts during the
            // start delay.
            self.locked = true;
            self._helper.gameObject.SetActive(false);
        }

        public override StateMachine.State Step()
        {
            // Both the start delay and save initialization are required, so the wait can last
            // longer than startTime.
            if (Time.time >= _endTime && SaveManager.IsInitialized)
            {
                if (GameManager.instance.playMode == PlayMode.COOP)
                {
                    // A save value of 0 starts COOP at level 0 with no level selection. Any other
                    // value starts at level 7 with level selection allowed.
                    int save = SaveManager.Save;

                    if (save == 0)
                    {
                        GameManager.instance.firstLevel = 0;
                        GameManager.instance.allowLevelSelection = false;
                    }
                    else
                    {
                        GameManager.instance.firstLevel = 7;
                        GameManager.instance.allowLevelSelection = true;
                    }

                    GameManager.instance.GoToIntro();
                }
                else
                    GameManager.instance.GoToLevel(GameManager.instance.firstLevel);

                // Returning null ends the state machine, so the scene change above runs once.
                return null;
            }

            return this;
        }
    }
}
