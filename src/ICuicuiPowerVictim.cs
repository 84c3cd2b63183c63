/// <summary>
/// Listener whose activation handler returns a bool result to the caller.
/// </summary>
public interface ICuicuiPowerVictim : IListener {
  bool OnCuicuiPowerActivate();
}
