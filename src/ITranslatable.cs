/// <summary>
/// Listener with a single Translate call that takes no arguments.
/// </summary>
public interface ITranslatable : IListener {
  void Translate();
}
