/// <summary>
/// Single callback, taking no arguments, signaling that this was killed.
/// </summary>
public interface IKillListener {
  void OnKilled();
}
