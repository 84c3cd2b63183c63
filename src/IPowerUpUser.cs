/*
 * Event-system handler that reports whether it can take a power-up and accepts one.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public interface IPowerUpUser : IEventSystemHandler {
  bool canGetPowerUp { get; }

  void GivePowerUp(PowerUpType type);
}
