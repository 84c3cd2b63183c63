/*
 * Projectile thrown by an enemy. The thrower fills in its velocity, deceleration, gravity and fall
 * limit, and each physics tick MoveState moves the body and updates that velocity. A trigger
 * contact during MoveState tries to hurt the touched object. A hit switches the missile to
 * ExplodeState, which plays the Death animation and deactivates it after explodeDuration. A kill
 * is credited to the thrower.
 */
using UnityEngine;

public class EnemyMissile : Ephemeral {
	public float explodeDuration;

	/// <summary>
	/// These fields are NonSerialized, so Unity neither saves nor shows them. They are set by the
	/// thrower at runtime.
	/// </summary>
	[System.NonSerialized] public GameObject thrower;
	[System.NonSerialized] public Vector2 velocity;
	[System.NonSerialized] public float deceleration;
	[System.NonSerialized] public float gravity;
	[System.NonSerialized] public float maxFallVelocity;

	Rigidbody2D body;

	protected StateMachine.State Moving() { return _moveState; }

	protected StateMachine.State Exploding() { return _explodeState; }

	protected override void Awake() {
		base.Awake();
		body = GetComponent<Rigidbody2D>();
		_moveState = new MoveState(this);
		_explodeState = new ExplodeState(this);
	}

	protected override void OnStart() {
		base.OnStart();
		currentState = Moving();
	}

	protected override void OnDisable() {
		// thrower is cleared so that a disabled missile keeps no reference to its thrower.
		thrower = null;
		base.OnDisable();
	}

	void OnTriggerEnter2D(Collider2D col) {
		MoveState state = currentState as MoveState;
		// Trigger contacts are forwarded only while moving, so contacts during the explosion do
		// nothing.
		if (state != null)
			state.NotifyTriggerEnter(col);
	}

	MoveState _moveState;
	ExplodeState _explodeState;

	class MoveState : StateMachine.State {
		EnemyMissile self;

		public MoveState(EnemyMissile s) {
			self = s;
		}

		public override StateMachine.State Step() {
			Vector2 position = self.body.position;
			// The position is advanced with the current velocity before the velocity changes, so
			// the new velocity takes effect on the next tick.
			position += self.velocity * Time.fixedDeltaTime;
			self.body.MovePosition(position);
			// The horizontal speed shrinks toward zero without changing sign. With vx 3,
			// deceleration 10 and dt 0.02, vx becomes 2.8. Once vx reaches 0 it stays at 0.
			self.velocity.x = Mathf.Sign(self.velocity.x) *
				Mathf.Max(Mathf.Abs(self.velocity.x) - self.deceleration * Time.fixedDeltaTime, 0);
			// Gravity lowers vy each tick, down to -maxFallVelocity. With vy -4.9, gravity 10, dt
			// 0.02 and maxFallVelocity 5, vy becomes -5 instead of -5.1.
			self.velocity.y = Mathf.Max(self.velocity.y - self.gravity * Time.fixedDeltaTime, -self.maxFallVelocity);
			return this;
		}

		public void NotifyTriggerEnter(Collider2D col) {
			Victim? victim = Attack.Hurt(AttackType.ENEMY_MISSILE, col.gameObject, self.gameObject);
			// A null victim means nothing was hurt, and the missile keeps flying.
			if (victim != null) {
				self.currentState = self.Exploding();
				if (victim.Value.attackResult == AttackResult.KILLED) {
					KillNotifier.NotifyKilled(self.thrower);
				}
			}
		}
	}

	class ExplodeState : StateMachine.State {
		EnemyMissile self;
		float _endTime;

		public ExplodeState(EnemyMissile s) {
			self = s;
		}

		public override void OnEnter() {
			self.SetAnimatorNextState("Death");
			_endTime = Time.fixedTime + self.explodeDuration;
		}

		public override StateMachine.State Step() {
			if (_endTime <= Time.fixedTime) {
				self.gameObject.SetActive(false);
			}
			return this;
		}
	}
}
