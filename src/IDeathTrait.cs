/*
 * Supplies an actor's death data: animator, death duration and sound.
 */
using UnityEngine;

public interface IDeathTrait {
  Actor actor { get; }

  Animator animator { get; }

  float deathTime { get; }

  Sound deathSound { get; }
}
