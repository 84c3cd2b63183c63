/// <summary>
/// Flower that reports its state and character, can be claimed by an id, and wilts.
/// </summary>
public interface IFlower {
  bool isFlowered { get; }

  int character { get; }

  bool Claim(int id);

  void Wilt();
}
