/*
 * Listener that is passed the ladder GameObject when that ladder is disabled.
 */
using UnityEngine;

public interface ILadderUser : IListener {
  void OnLadderDisable(GameObject ladder);
}
