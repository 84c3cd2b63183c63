/*
 * Shrinks this light's radius to zero over deathTime seconds once OnDeath is called. Disabling it
 * restores the radius captured in Awake.
 */
using UnityEngine;

public class ActorLight2DSource : Light2DSource, IDeathListener {
    public float deathTime;

    private float _originalRadius;
    private float _deathTime;

    public float originalRadius {get {return _originalRadius;}}   

    protected override void Awake() {
        base.Awake();
        
        _originalRadius = radius;
        _deathTime = -1f;
    }

    void OnDisable() {
        radius = _originalRadius;
        _deathTime = -1f;
    }

    public void OnDeath() {
		_deathTime = Time.time;
    }

    void Update() {
		if (_deathTime >= 0f) {
			// Mathf.Lerp clamps its ratio, so with deathTime 2 the radius is half the original one
			// second after death and stays at zero after two.
			radius = Mathf.Lerp(_originalRadius, 0f, (Time.time - _deathTime) / deathTime);
		}
    }

	public void LerpDisappear(float ratio) {
		radius = Mathf.Lerp(_originalRadius, 0f, ratio);
	}

	public void LerpAppear(float ratio) {
		radius = Mathf.Lerp(0f, _originalRadius, ratio);
	}
}
