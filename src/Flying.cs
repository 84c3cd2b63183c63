/*
 * Base for airborne actors: caches collider, body and a Pivot child in Awake and exposes the body
 * velocity. On start it turns a Y-flipped root rotation into a left-facing direction by rotating
 * the pivot instead.
 */
using UnityEngine;


public class Flying : Actor {
	protected	Collider2D		collider;
	protected	Rigidbody2D		body;
	protected	GameObject		pivot;

	private		bool			_direction;	// left or right

	public Vector2 extents {get {return collider.bounds.extents;}}
	public Vector2 velocity {get {return body.velocity;} set {body.velocity = value;}}
	public bool direction {
		get {return _direction;}
		set {
			_direction = value;
			if (pivot) {
				// (0, 1, 0, 0) is a half-turn about Y that mirrors the pivot; this sets the
				// pivot's world rotation rather than its local one.
				pivot.transform.rotation = (_direction == true ? Quaternion.identity : new Quaternion(0f, 1f, 0f, 0f));
			}
		}
	}


	protected override void Awake() {
		base.Awake();

		collider = GetComponent<Collider2D>();
		body = GetComponent<Rigidbody2D>();
		pivot = GetChild("Pivot");
	}

	protected override void OnStart() {
		base.OnStart();

		if (Mathf.Approximately(transform.rotation.y, 1f)) {
			transform.rotation = Quaternion.identity;
			direction = false;
		} else {
			direction = true;
		}
	}
}
