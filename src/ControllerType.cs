/// <summary>
/// Distinguishes the two input device kinds: keyboard or gamepad.
/// </summary>
public enum ControllerType {
  KEYBOARD,
  GAMEPAD
}
