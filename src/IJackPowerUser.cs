/// <summary>
/// Avatar that supplies Jack power duration and velocity, and toggles its damage zone.
/// </summary>
public interface IJackPowerUser : IAvatar, ICharacter, IActor {
  float GetJackPowerDuration();

  float GetJackPowerVelocity();
  void SetJackDamageZoneEnable(bool enable);
}
