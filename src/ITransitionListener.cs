/// <summary>
/// Listener for transition start, progress as a float ratio, and end.
/// </summary>
public interface ITransitionListener : IListener {
  void OnTransitionStart();

  void OnTransitionUpdate(float ratio);

  void OnTransitionEnd();
}
