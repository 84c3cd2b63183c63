/// <summary>
/// Receives animator state enter and exit notices, identified by integer hash.
/// </summary>
public interface IAnimationListener {
  void OnAnimationStateEnter(int hash);
  void OnAnimationStateExit(int hash);
}
