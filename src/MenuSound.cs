/// <summary>
/// Three menu sound cues: validate, move and back.
/// </summary>
public enum MenuSound {
  VALIDATE,
  MOVE,
  BACK
}
