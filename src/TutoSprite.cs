/*
 * Shows the prompt for `button` as text on a TextMeshPro, for the keyboard (controller 0) and for
 * the first gamepad found among the players at Start. LateUpdate asks the InputManager for the
 * button names each frame. It rebuilds the text only on the first frame or when a tracked name
 * changes. The gamepad line comes first and the keyboard line second.
 */
using TMPro;
using UnityEngine;

public class TutoSprite : MonoBehaviour
{
    public GameButton button;

    private TextMeshPro _text;
    private ButtonName mKeyboardButtonName;
    private ButtonName mGamepadButtonName;

    private int mUsedGamepad;
    private bool mUsingKeyboard;
    private bool mUsingGamepad;

    private bool mFirst;

    private void Awake()
    {
        _text = GetComponent<TextMeshPro>();
        mKeyboardButtonName = ButtonName.Unknown;
        mGamepadButtonName = ButtonName.Unknown;
    }

    private void Start()
    {
        var enumerator = GameManager.instance.GetPlayers();
        while (enumerator.MoveNext())
        {
            // Controller 0 is the keyboard; only the first non-zero controller seen is tracked, so
            // other gamepads are not shown.
            if (enumerator.Current.controller == 0)
                mUsingKeyboard = true;
            else if (!mUsingGamepad)
            {
                mUsingGamepad = true;
                mUsedGamepad = enumerator.Current.controller;
            }
        }

        mFirst = true;
    }

    private void LateUpdate()
    {
        var keyboardButtonName = ButtonName.Unknown;
        var gamepadButtonName = ButtonName.Unknown;

        if (mUsingGamepad)
        {
            gamepadButtonName = InputManager.instance.GetButtonName(mUsedGamepad, button);
        }

        if (mUsingKeyboard)
        {
            keyboardButtonName = InputManager.instance.GetButtonName(0, button);
        }

        // Names are compared only for the devices in use; mFirst forces the first build even when
        // both names are Unknown.
        if (mFirst || (mUsingKeyboard && keyboardButtonName != mKeyboardButtonName) || (mUsingGamepad && gamepadButtonName != mGamepadButtonName))
        {
            mKeyboardButtonName = keyboardButtonName;
            mGamepadButtonName = gamepadButtonName;

            mFirst = false;

            var text = string.Empty;

            if (mUsingGamepad)
                text += InputDisplay.GetInputText(gamepadButtonName);

            if (mUsingKeyboard)
            {
                // The newline is added only when the gamepad produced text, so a keyboard-only
                // prompt has no leading blank line.
                if (!string.IsNullOrEmpty(text))
                    text += "\n";

                text += InputDisplay.GetInputText(keyboardButtonName);
            }

            _text.text = text;
        }
    }
}
