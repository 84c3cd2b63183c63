/// <summary>
/// Listener for two level events: the level being won and disappearing.
/// </summary>
public interface ILevelListener : IListener {
  void OnLevelWon();
  void OnLevelDisapear();
}
