/*
 * Runs one join slot of the character select from its own controller. Open gives the slot a
 * controller and a free character from CharaSelect, and each Update then reads cancel, submit and
 * left or right on that controller only. Submit on an unlocked character creates the player
 * through GameManager and keeps its id. A cancel on a validated slot destroys that player, and a
 * cancel on an unvalidated slot closes it. SetCharacter pushes the character and the opened and
 * validated flags to the Animator, so it is called after every change to them.
 */
using UnityEngine;
using TMPro;

// A join slot of the character select: it reads its own controller to choose a character,
// validate it (the player is created) or back out.
public class PlayerSelect : PeldariaBehaviour
{
    private CharaSelect _menu;
    private Animator _animator;
    private TextMeshProUGUI _name;

    private bool _opened;
    private bool _validated;
    private int _controller = -1;
    private int _character;
    private int _player;
    /// <summary>
    /// Update skips the frame recorded here, so the slot reads no input on the frame it was opened.
    /// </summary>
    private int _openFrame;

    public bool opened
    {
        get { return _opened; }
    }

    public bool validated
    {
        get { return _validated; }
    }

    // -1 when closed.
    public int controller
    {
        get { return _controller; }
    }

    // 0 when closed.
    public int character
    {
        get { return _character; }
    }

    protected override void Awake()
    {
        base.Awake();
        _menu = GetComponentInParent<CharaSelect>();
        _animator = GetComponent<Animator>();
        _name = GetChildComponent<TextMeshProUGUI>("Name");
    }

    public void Open(int controller)
    {
        _opened = true;
        _validated = false;
        _controller = controller;
        _openFrame = Time.frameCount;
        MenuSoundManager.instance.Play(MenuSound.VALIDATE);
        SetCharacter(_menu.GetAvailableCharacter());
    }

    void Close()
    {
        _opened = false;
        _controller = -1;
        SetCharacter(0);
    }

    void SetCharacter(int c)
    {
        _character = c;
        // Character 0 means no character and is shown as an empty name.
        _name.text = c > 0 ? GameManager.instance.GetCharacterName(c) : "";
        _animator.SetInteger("Character", c);
        _animator.SetBool("Opened", _opened);
        _animator.SetBool("Validated", _validated);
    }

    // Next character not taken by a validated slot, to the right (1) or to the left (-1).
    void Move(int direction)
    {
        int nb = System.Enum.GetNames(typeof(PlayableCharacter)).Length;
        int c = _character;
        // There are at most nb tries, so when every character is locked the slot keeps its
        // character and plays no sound.
        for (int i = 0; i < nb; i++)
        {
            // Steps through 1..nb with wrap: with nb 4, moving right from 4 gives (4-1+1+4)%4+1 =
            // 1, and moving left from 1 gives (1-1-1+4)%4+1 = 4.
            c = (c - 1 + direction + nb) % nb + 1;
            if (!_menu.IsCharacterLocked(c))
            {
                MenuSoundManager.instance.Play(MenuSound.MOVE);
                SetCharacter(c);
                return;
            }
        }
    }

    void Update()
    {
        if (!_opened || _menu.locked || Time.frameCount == _openFrame)
            return;

        InputManager input = InputManager.instance;
        if (input.ButtonWentDown(_controller, GameButton.CANCEL))
        {
            MenuSoundManager.instance.Play(MenuSound.BACK);
            if (_validated)
            {
                _validated = false;
                GameManager.instance.DestroyPlayer(_player);
                // The character is unchanged; the call only updates the Animator's Validated flag.
                SetCharacter(_character);
            }
            else
                Close();
        }
        else if (!_validated)
        {
            if (input.ButtonWentDown(_controller, GameButton.SUBMIT))
            {
                // Checked again at submit because the shown character may have become locked after
                // it was chosen.
                if (!_menu.IsCharacterLocked(_character))
                {
                    _validated = true;
                    _player = GameManager.instance.CreatePlayer(_controller, _character).id;
                    MenuSoundManager.instance.Play(MenuSound.VALIDATE);
                    SetCharacter(_character);
                }
            }
            else if (input.ButtonWentDown(_controller, GameButton.MENU_LEFT) || input.AxisWentLeft(_controller, GameAxis.LEFT_X))
                Move(-1);
            else if (input.ButtonWentDown(_controller, GameButton.MENU_RIGHT) || input.AxisWentRight(_controller, GameAxis.LEFT_X))
                Move(1);
        }
    }
}
