/*
 * Post-processing step that hands nearby 2D lights to a material and blits the camera image
 * through it. Lights whose circle can reach the camera's orthographic view are packed, up to
 * Light2DSource.maxLight, as a viewport-space centre plus a radius; when the static enable flag is
 * off the image is copied unchanged.
 */
using UnityEngine;

public class Light2DRenderer : MonoBehaviour
{
  public Material material;

  /// <summary>
  /// Static, so this flag and alpha apply to every renderer at once.
  /// </summary>
  public static bool enable = false;

  public static float alpha = 1.0f;

  private Camera camera; // For current RenderTexture
  private Vector4[] coords; // XY = Center, Z = 0, W = Radius
  private int nbLightId;
  private int lightsId;
  private int alphaId;

  public Light2DRenderer() {
    this.coords = new Vector4[Light2DSource.maxLight];
  }

  private void Awake() {
    this.camera = this.GetComponent<Camera>();
    this.nbLightId = Shader.PropertyToID("_NbLight");
    this.lightsId = Shader.PropertyToID("_Lights");
    this.alphaId = Shader.PropertyToID("_Alpha");
  }

  private void OnRenderImage(RenderTexture source, RenderTexture destination) {
    if (!Light2DRenderer.enable) {
      Graphics.Blit(source, destination);
      return;
    }

    float aspect = this.camera.aspect;
    float orthographicSize = this.camera.orthographicSize;

    Vector2 cameraPos = this.camera.transform.localPosition;
    // Half the view's width and height in world units.
    Vector2 cameraOffset = new Vector2(this.camera.aspect * orthographicSize, orthographicSize);

    int nbLight = 0;
    foreach (Light2DSource light in Light2DSource.lights) {
      Vector2 lightPos = light.transform.position;
      float lightRadius = light.radius;

      // Rectangle test widened by the radius, so a light just off screen still counts if its
      // radius reaches into view.
      if (light.isActiveAndEnabled &&
          Mathf.Abs(lightPos.x - cameraPos.x) <= cameraOffset.x + lightRadius &&
          Mathf.Abs(lightPos.y - cameraPos.y) <= cameraOffset.y + lightRadius) {
        Vector3 vp = this.camera.WorldToViewportPoint(lightPos);

        // The radius is divided by the view width in world units: orthographicSize 5 and aspect 2
        // give a width of 20, so a radius of 4 becomes 0.2.
        this.coords[nbLight] = new Vector4(
          vp.x, vp.y,
          0,
          lightRadius / (orthographicSize * 2 * aspect)
        );

        nbLight++;

        if (nbLight == Light2DSource.maxLight) {
          break;
        }
      }
    }

    this.material.SetFloat(this.alphaId, Light2DRenderer.alpha);
    // Slots past nbLight keep values from earlier frames; only the count marks how many were
    // filled this frame.
    this.material.SetInt(this.nbLightId, nbLight);
    this.material.SetVectorArray(this.lightsId, this.coords);
    Graphics.Blit(source, destination, this.material);
  }
}
