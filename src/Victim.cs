/*
 * Pairs a GameObject with an attack result; as a struct it is copied by value.
 */
using UnityEngine;

public struct Victim {
  public GameObject gameObject;

  public AttackResult attackResult;
}
