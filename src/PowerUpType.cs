/// <summary>
/// Power-up kinds; NONE comes first, so it is the zero default.
/// </summary>
public enum PowerUpType {
  NONE,
  MISSILE,
  MINE,
  BOMB
}
