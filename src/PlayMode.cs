/// <summary>
/// Play modes; NONE is value zero, so it is the enum default.
/// </summary>
public enum PlayMode {
  NONE,
  COOP,
  TIME_ATTACK,
  DEATH_MATCH
}
