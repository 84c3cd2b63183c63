/// <summary>
/// Single listener callback, taking no arguments, invoked on death.
/// </summary>
public interface IDeathListener {
  void OnDeath();
}
