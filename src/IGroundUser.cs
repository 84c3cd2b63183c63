/// <summary>
/// Receives paired entering and leaving notices for mud and for ice.
/// </summary>
public interface IGroundUser {
  void NotifyEnteringMud();
  void NotifyLeavingMud();
  void NotifyEnteringIce();
  void NotifyLeavingIce();
}
