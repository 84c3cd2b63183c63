/*
 * UI root exposing its GameObject and a read-only locked flag.
 */
using UnityEngine;

public interface IUIRoot {
  GameObject gameObject { get; }

  bool locked { get; }
}
