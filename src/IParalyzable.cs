/*
 * Contract to release the implementer and to teleport it to a 2D position.
 */
using UnityEngine;

public interface IParalyzable {
  void Release();

  void Teleport(Vector2 position);
}
