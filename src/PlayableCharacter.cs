/// <summary>
/// Four playable characters; KUKU is value zero, so it is the enum default.
/// </summary>
public enum PlayableCharacter {
  KUKU,
  VANILLE,
  REGLISSE,
  ANIS
}
