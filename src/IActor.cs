/*
 * Common actor contract: a Unity GameObject, 2D position, current and return states, a death flag,
 * and animator state requests.
 */
using UnityEngine;

public interface IActor {
  GameObject gameObject { get; }

  StateMachine.State currentState { get; set; }

  StateMachine.State returnState { get; set; }

  Vector2 position { get; set; }

  bool isDead { get; }

  void SetDead();
  void SetAnimatorNextState(string nextState);
}
