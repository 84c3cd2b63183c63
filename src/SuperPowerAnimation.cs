/// <summary>
/// Super-power animation choices; NONE is value zero, the enum default.
/// </summary>
public enum SuperPowerAnimation {
  NONE,
  PRALINE,
  VANILLE,
  REGLISSE,
  ANIS,
  ANIS_REGLISSE
}
