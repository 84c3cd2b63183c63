/*
 * Drops an object straight down with its own integrated gravity instead of the physics engine.
 * Each fixed step it casts its circle ahead by that step's travel and snaps onto the first floor
 * hit. It then calls OnHitGround once and afterwards holds still.
 */
using UnityEngine;
using static Layers;


[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(CircleCollider2D))]
public class Droppable : Ephemeral {
	public float	gravity;
	public float	maxFallVelocity;


	protected	Rigidbody2D		body;
	protected	CircleCollider2D	collider;

	private		float	_velocity;
	private		bool	_hitGround;


	protected virtual void OnHitGround() {}


	protected override void Awake() {
		base.Awake();
		
		body = GetComponent<Rigidbody2D>();
		collider = GetComponent<CircleCollider2D>();
	}

	protected override void OnStart() {
		base.OnStart();

		_velocity = 0f;
		_hitGround = false;
	}

	protected override void FixedUpdate() {
		base.FixedUpdate();

		if (!_hitGround) {
			_velocity = Mathf.Max(_velocity - gravity * Time.fixedDeltaTime, -maxFallVelocity);
			Collisions.Collision?  col = Collisions.CircleCastClosest(Terrain, FloorTags, position, Vector2.down, Mathf.Abs(_velocity) * Time.fixedDeltaTime, collider.radius, false);
			if (col.HasValue) {
				// Velocity is set so this step's move covers exactly the hit distance; a hit 0.05
				// away with fixedDeltaTime 0.02 gives -2.5.
				_velocity = -col.Value.distance / Time.fixedDeltaTime;
				OnHitGround();
				_hitGround = true;
			}
			body.MovePosition(position + new Vector2(0f, _velocity * Time.fixedDeltaTime));
		} else {
			body.velocity = Vector2.zero;
		}
	}
}
