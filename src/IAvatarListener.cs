/// <summary>
/// Listener told which avatar died, identified by its integer id.
/// </summary>
public interface IAvatarListener : IListener {
  void OnAvatarDie(int id);
}
