/// <summary>
/// Two selector button directions: RIGHT is zero and LEFT is one.
/// </summary>
public enum SelectorButtonDirection {
  RIGHT,
  LEFT
}
