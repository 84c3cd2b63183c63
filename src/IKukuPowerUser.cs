/// <summary>
/// Avatar that supplies the Kuku power's duration, gravity, jump impulse, fall limit, and air and
/// ground motion values, toggles its damage zone, and returns a flower count.
/// </summary>
public interface IKukuPowerUser : IAvatar, ICharacter, IActor {
  float GetKukuPowerDuration();

  float GetKukuPowerGravity();

  float GetKukuPowerJumpImpulse();

  float GetKukuPowerMaxFallVelocity();

  float GetKukuPowerAirVelocity();

  float GetKukuPowerAirAcceleration();

  float GetKukuPowerAirDeceleration();

  float GetKukuPowerGroundVelocity();

  float GetKukuPowerGroundAcceleration();

  float GetKukuPowerGroundDeceleration();
  void SetKukuPowerDamageZoneEnable(bool enable);

  int GetNbFlowerForAch();
}
