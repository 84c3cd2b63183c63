/// <summary>
/// Movement trait bound to a Character: supplies ground, air and fall parameters, plus a Moving
/// state.
/// </summary>
public interface IMoveTrait {
  Character character { get; }

  float GetGroundVelocity();

  float GetGroundAcceleration();

  float GetGroundDeceleration();

  float GetAirVelocity();

  float GetAirAcceleration();

  float GetAirDeceleration();

  float GetGravity();

  float GetMaxFallVelocity();

  StateMachine.State Moving();
}
