/*
 * A missile that flies straight along its facing direction from the moment it starts and explodes
 * on the first contact it manages to hurt. OnTriggerEnter2D passes contacts to the move state.
 * OnHurt lets a missile attack blow it up while it is still moving. The explode state plays the
 * effect, marks the missile dead and deactivates it after explodeDuration.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

public class Missile : Ephemeral, IHurtable
{
	// Missile

	public float velocity = 1;
	public float explodeDuration;

	private Rigidbody2D body;
	private Sound bootSound;
	private Sound explodeSound;

	protected StateMachine.State Moving () { return this._moveState; }
	protected StateMachine.State Exploding () { return this._explodeState; }

	private MoveState _moveState;
	private ExplodeState _explodeState;

	private class MoveState : StateMachine.State
	{
		private Missile self;
		public MoveState (Missile s) { this.self = s; }

		public override void OnEnter ()
		{
			this.self.bootSound.Play (0);
		}

		public override StateMachine.State Step () 
		{
			Vector3 speed = self.body.position;
			// The missile moves along its rotated local right axis by velocity times the fixed
			// step. With velocity 10 and a 0.02 step, it advances 0.2 units per physics step.
			speed += self.transform.rotation * Vector3.right * Time.fixedDeltaTime * self.velocity;
			// MovePosition moves the rigidbody through the physics system rather than setting the
			// transform directly.
			self.body.MovePosition(speed);
			
			return this;
		}

		public void NotifyTriggerEnter (Collider2D col)
		{
			if (Attack.Hurt (AttackType.POWER_UP_MISSILE, col.gameObject, this.self.gameObject) != null) 
			{
				this.self.currentState = this.self.Exploding ();
			}
		}
	}

	private class ExplodeState : StateMachine.State
	{
		private Missile self;
		float _endTime;
		
		public ExplodeState (Missile s) { self = s; }

		public override void OnEnter ()
		{
			this.self._animator.SetTrigger ("Explode");

			if (this.self.explodeSound != null) 
			{
				this.self.explodeSound.Play (0);
			}

			this._endTime = Time.fixedTime + self.explodeDuration;
			this.self.SetDead ();
		}

		public override StateMachine.State Step () 
		{
			if (this._endTime <= Time.fixedTime) 
			{
				this.self.gameObject.SetActive (false);
			}
			return this;
		}
	};

	#region Actor implementation

	protected override void Awake ()
	{
		base.Awake ();

		this.body = this.gameObject.GetComponent <Rigidbody2D> ();
		this.bootSound = this.GetChildComponent<Sound> ("BootSound");
		this.explodeSound = this.GetChildComponent<Sound> ("ExplodeSound");

		this._moveState = new MoveState (this);
		this._explodeState = new ExplodeState (this);

		// On change l'ordre de tri pour le sprite
		SortingGroup sortGroup = this.GetComponent<SortingGroup> ();
		sortGroup.sortingOrder = SpriteOrder.GetOrder ();
	}

	protected override void OnStart()
	{
		base.OnStart ();

		this.currentState = this.Moving ();
	}

	#endregion

	#region Trigger interaction

	void OnTriggerEnter2D (Collider2D col)
	{
		// Contacts are handled only while the missile is moving, so an exploding missile cannot
		// hit again.
		MoveState mvState = this.currentState as MoveState;
		if (mvState != null) 
		{
			mvState.NotifyTriggerEnter (col);
		}
	}

	#endregion

	#region IHurtable implementation

	public AttackResult OnHurt(AttackType type, GameObject attacker)
	{
		MoveState mvState = this.currentState as MoveState;
		// Only a missile attack against a moving missile counts. Every other case, including a
		// second hit on a missile that is already exploding, reports it as not targetable.
		if (mvState != null && type == AttackType.POWER_UP_MISSILE) 
		{
			this.currentState = this.Exploding ();
			return AttackResult.KILLED;
		}
		return AttackResult.NOT_TARGETABLE;
	}

	#endregion
};
