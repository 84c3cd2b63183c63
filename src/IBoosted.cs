/// <summary>
/// Exposes a single read-only flag telling whether the implementer is boosted.
/// </summary>
public interface IBoosted {
  bool boosted { get; }
}
