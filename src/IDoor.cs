/*
 * Door contract that reports the destination of using it as a 2D point.
 */
using UnityEngine;

public interface IDoor {
  Vector2 GetDestination();
}
