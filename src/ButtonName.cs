// The physical key or gamepad input that a GameButton is bound to.
// Keyboard members are named as their KeyCode; gamepad members as an Xbox pad's.
public enum ButtonName {
  Unknown,

  // Keyboard
  A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
  Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
  Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
  KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter,
  UpArrow, DownArrow, LeftArrow, RightArrow,
  Space, Return, Escape, Backspace, Tab, Delete, Insert, Home, End, PageUp, PageDown,
  LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
  F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
  Comma, Period, Slash, Semicolon, Quote, LeftBracket, RightBracket, Backslash, Minus, Equals, BackQuote,

  // Gamepad
  GamepadA, GamepadB, GamepadX, GamepadY,
  GamepadLB, GamepadRB, GamepadLT, GamepadRT,
  GamepadLS, GamepadRS, GamepadBack, GamepadStart,
  DPadUp, DPadDown, DPadLeft, DPadRight,
  LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight
}
