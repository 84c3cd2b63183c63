/*
 * Post-processes the rendered image: while the static enable flag is set, it blits through the
 * material with the static color and this component's length, otherwise it copies the frame
 * unchanged. Being static, enable is reset for every instance by any Awake.
 */
using UnityEngine;

public class Gradient2DRenderer : MonoBehaviour {
    public Material material;
	public float	length;
    public static Color color;
    public static bool enable;

    private int colorId;
    private int lengthId;

    void Awake() {
        colorId = Shader.PropertyToID("_Color");
        lengthId = Shader.PropertyToID ("_Length");
        enable = false;
    }

	void OnRenderImage(RenderTexture source, RenderTexture destination) {
        if (!enable) {
            Graphics.Blit(source, destination);
            return;
        }

		material.SetColor(colorId, color);
        material.SetFloat(lengthId, length);
        Graphics.Blit(source, destination, material);  
	}
}
