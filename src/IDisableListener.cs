/*
 * Callback that receives the GameObject that was disabled as its argument.
 */
using UnityEngine;

public interface IDisableListener {
  void OnGameObjectDisable(GameObject other);
}
