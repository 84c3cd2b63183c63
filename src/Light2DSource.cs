/*
 * Keeps a static list of all sources: each adds itself in Awake and removes itself when destroyed,
 * while maxLight caps how many the renderer packs for its shader.
 */
using System.Collections.Generic;

using UnityEngine;

public class Light2DSource : MonoBehaviour
{
  public const int maxLight = 50; // For shader

  public static List<Light2DSource> lights;

  public float radius;

  static Light2DSource() {
    Light2DSource.lights = new List<Light2DSource>(100);
  }

  protected virtual void Awake() {
    Light2DSource.lights.Add(this);
  }

  private void OnDestroy() {
    Light2DSource.lights.Remove(this);
  }
}
