/*
 * Root object exposing its GameObject and Transform, driven by PreKick, Kick and Halt.
 */
using UnityEngine;

public interface IRoot {
  GameObject gameObject { get; }

  Transform transform { get; }

  void PreKick();

  void Kick();

  void Halt();
}
