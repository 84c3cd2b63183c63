/// <summary>
/// Listener for players being added, removed, changed, given power-ups, or using them, identified
/// by id.
/// </summary>
public interface IPlayerListener : IListener {
  void OnPlayerAdded(int id);

  void OnPlayerRemoved(int id);

  void OnPlayerChanged(int id);

  void OnPlayerGotPowerUp(int id, float rollTime);

  void OnPlayerUsePowerUp(int id);
}
