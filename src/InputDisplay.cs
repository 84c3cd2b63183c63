// Shows keys and gamepad buttons in the texts: a key's label, or the sprite of a gamepad button.
public static class InputDisplay
{
    // The controller whose inputs are shown and awaited.
    public static int controller { get; set; }

    /// <summary>
    /// Inputs that need their own text are matched first; any key left over gets a label built from
    /// its enum name.
    /// </summary>
    public static string GetInputText(ButtonName button)
    {
        switch (button)
        {
            case ButtonName.Unknown: return "[?]";
            // Gamepad inputs become rich text sprite tags rather than letters.
            case ButtonName.GamepadA: return Sprite("A");
            case ButtonName.GamepadB: return Sprite("B");
            case ButtonName.GamepadX: return Sprite("X");
            case ButtonName.GamepadY: return Sprite("Y");
            case ButtonName.GamepadLB: return Sprite("LB");
            case ButtonName.GamepadRB: return Sprite("RB");
            case ButtonName.GamepadLT: return Sprite("LT");
            case ButtonName.GamepadRT: return Sprite("RT");
            case ButtonName.GamepadLS: return Sprite("LS");
            case ButtonName.GamepadRS: return Sprite("RS");
            case ButtonName.GamepadBack: return Sprite("BACK");
            case ButtonName.GamepadStart: return Sprite("START");
            case ButtonName.DPadUp: return Sprite("UP");
            case ButtonName.DPadDown: return Sprite("DOWN");
            case ButtonName.DPadLeft: return Sprite("LEFT");
            case ButtonName.DPadRight: return Sprite("RIGHT");
            // The four directions of the left stick share one sprite with the stick's click,
            // GamepadLS.
            case ButtonName.LeftStickUp:
            case ButtonName.LeftStickDown:
            case ButtonName.LeftStickLeft:
            case ButtonName.LeftStickRight: return Sprite("LS");
            case ButtonName.UpArrow: return "[Up]";
            case ButtonName.DownArrow: return "[Down]";
            case ButtonName.LeftArrow: return "[Left]";
            case ButtonName.RightArrow: return "[Right]";
            case ButtonName.Return: return "[Enter]";
            case ButtonName.Escape: return "[Esc]";
            case ButtonName.Comma: return "[,]";
            case ButtonName.Period: return "[.]";
            case ButtonName.Slash: return "[/]";
            case ButtonName.Semicolon: return "[;]";
            case ButtonName.Quote: return "[']";
            // Brackets are not escaped: LeftBracket shows as [[] and RightBracket as []].
            case ButtonName.LeftBracket: return "[[]";
            case ButtonName.RightBracket: return "[]]";
            case ButtonName.Backslash: return "[\\]";
            case ButtonName.Minus: return "[-]";
            case ButtonName.Equals: return "[=]";
            case ButtonName.BackQuote: return "[`]";
        }
        string name = button.ToString();
        // The prefix is stripped from the name, so Alpha7 gives [7].
        if (name.StartsWith("Alpha"))
            return $"[{name.Substring(5)}]";
        // Every Keypad name without a case lands here, so Keypad7 gives [Num 7] and KeypadEnter
        // gives [Num Enter].
        if (name.StartsWith("Keypad"))
            return $"[Num {name.Substring(6)}]";
        // Any other name is shown whole: F5 gives [F5] and LeftShift gives [LeftShift].
        return $"[{name}]";
    }

    private static string Sprite(string name)
    {
        // Sprite of LB gives <sprite name="LB">.
        return $"<sprite name=\"{name}\">";
    }
}
