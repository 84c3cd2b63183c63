/*
 * Menu element exposing its GameObject and normal, appear and disappear transitions.
 */
using UnityEngine;

public interface IMenuElement {
  GameObject gameObject { get; }

  void Normal();
  void Appear();
  void Disappear();
}
