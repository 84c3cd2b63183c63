/// <summary>
/// Extends character and actor with an id, character and controller numbers, button-press flags,
/// power-up and super-power control, and respawn.
/// </summary>
public interface IAvatar : ICharacter, IActor {
  int id { get; }

  int character { get; }

  int controller { get; }

  bool ladderButtonPressed { get; }

  bool attackButtonPressed { get; }

  bool powerUpButtonPressed { get; }

  bool canUsePowerUp { get; }
  void UsePowerUp();

  bool isUsingSuperPower { get; }
  void SetRemainingSuperPower(float remaining);
  void StopUsingSuperPower();

  void Respawn(bool mercy, bool death);
}
