/// <summary>
/// Listener with one callback invoked when a scene unloads.
/// </summary>
public interface ISceneUnloadListener : IListener {
  void OnSceneUnload();
}
