/// <summary>
/// Listener-typed contract with one OnKill command taking no arguments.
/// </summary>
public interface IKillable : IListener {
  void OnKill();
}
