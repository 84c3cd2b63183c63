/*
 * Event-system handler told when a GameObject enters, stays on, or exits a step.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public interface IStepListener : IEventSystemHandler {
  GameObject gameObject { get; }

  void OnStepEnter(GameObject gameObject);

  void OnStepExit(GameObject gameObject);

  void OnStepStay(GameObject gameObject);
}
