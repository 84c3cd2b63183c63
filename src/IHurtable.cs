/*
 * Unity event-system handler that returns an attack result when hurt by an attacker.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public interface IHurtable : IEventSystemHandler {
  AttackResult OnHurt(AttackType type, GameObject attacker);
}
