/*
 * Keeps the main and UI cameras at a 16:9 viewport by shrinking their rects into centered bars,
 * and enables a background camera to fill the rest. Rects are computed at Start and again whenever
 * the screen ratio changes.
 */
using UnityEngine;


public class AspectRatio : MonoBehaviour {
	
	private const float desiredAspect = 16f/9f;
	
	public Camera camera;
	public Camera uiCamera;
	public Camera backgroundCamera;
	
	private float _currentAspect;
	
	void Start() {
		UpdateCamera(((float)Screen.width) / ((float)Screen.height));    
	}
	
	void Update() {
		float currentAspect = ((float)Screen.width) / ((float)Screen.height);
		
		if (!Mathf.Approximately(currentAspect, _currentAspect) ) {
			UpdateCamera(currentAspect);
		}
	}
	
	
	private void UpdateCamera(float currentAspect) {
		_currentAspect = currentAspect;
		
		if (Mathf.Abs(desiredAspect - currentAspect) < 0.001f ) {
			// Just do nothing !
			camera.rect = new Rect(0, 0, 1, 1);
			uiCamera.rect = new Rect(0, 0, 1, 1);
			backgroundCamera.enabled = false;
		} else if (currentAspect > desiredAspect) {
			// Too large (we know here desiredAspect/currentAspect < 1 )
			float calculatedWidth = 1f - (desiredAspect/currentAspect);
			// Worked example for a 2.0 screen: 1 - 1.778/2 ≈ 0.111, so the viewport starts at x
			// 0.056 with width 0.889, centered.
			camera.rect = new Rect(calculatedWidth/2, 0, 1 - calculatedWidth, 1 );
			uiCamera.rect = new Rect(calculatedWidth/2, 0, 1 - calculatedWidth, 1 );
			backgroundCamera.enabled = true;
		} else {
			// Too square (currentAspect < desiredAspect )
			float calculatedHeight = 1f - (currentAspect/desiredAspect);
			// Worked example for 4:3 (1.333): 1 - 1.333/1.778 = 0.25, so the viewport starts at y
			// 0.125 with height 0.75.
			camera.rect = new Rect(0, calculatedHeight/2, 1, 1 - calculatedHeight );
			uiCamera.rect = new Rect(0, calculatedHeight/2, 1, 1 - calculatedHeight );
			backgroundCamera.enabled = true;
		}
	}
}
