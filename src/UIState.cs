/// <summary>
/// UI visibility states; SHOWING is first, so it is the zero default.
/// </summary>
public enum UIState {
  SHOWING,
  HIDING,
  SHOWN,
  HIDDEN
}
