/*
 * Adds ladder velocity, tolerance, top direction, and climbing-up and climbing-down states to
 * movement traits.
 */
using UnityEngine;

public interface IMoveLadderTrait : IMoveTrait {
  float GetLadderVelocity();

  float GetLadderTolerance();

  bool GetLadderTopDirection();

  StateMachine.State AscendingLadder(Collider2D ladder);

  StateMachine.State DescendingLadder(Collider2D ladder);
}
