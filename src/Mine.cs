/*
 * A dropped mine that boots after landing, then stands by armed until someone steps on it, a
 * flying object touches it, or its time to live runs out. Control runs from OnHitGround to the
 * boot state, then to stand-by, which ends in either the explode state or the defuse state. Both
 * of those end states play an animation, mark the mine dead and deactivate it after their
 * duration. The triggers start disabled and are enabled only while standing by. The Unity
 * callbacks forward contacts to the stand-by state only when it is current, and Defuse lets other
 * code end the mine early.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

public class Mine : Droppable, IStepListener
{
	// Mine

	public float bootTime = 1.0f;
	public float timeToLive;
	public float explodeDuration;
	public float defuseDuration;

	private Collider2D trigger;
	private Collider2D flyingTrigger;
	private Sound bootSound;
	private Sound explodeSound;

	protected StateMachine.State Booting () { return this._bootState; }
	protected StateMachine.State StandingBy () { return this._standByState; }
	protected StateMachine.State Exploding () { return this._explodeState; }
	protected StateMachine.State Defusing () { return this._defuseState; }

	private BootState _bootState;
	private StandByState _standByState;
	private ExplodeState _explodeState;
	private DefuseState _defuseState;

	private class BootState : StateMachine.State
	{
		private Mine self;
		float _endTime;
		bool _opened;

		public BootState (Mine s) { self = s; }

		public override void OnEnter ()
		{
			this._endTime = Time.fixedTime + this.self.bootTime;
			this._opened = false;
		}

		public override StateMachine.State Step ()
		{
			// The Booting flag is raised once, on the first step with less than 0.9 left before
			// the deadline. With bootTime 1 that happens about 0.1 into the boot; with a bootTime
			// under 0.9 it happens on the first step.
			if (this._endTime - Time.fixedTime < 0.9f && this._opened == false) 
			{
				this.self._animator.SetBool ("Booting", true);
				this._opened = true;
			}

			if (Time.fixedTime < this._endTime) 
			{
				return this;
			}

			return this.self.StandingBy ();
		}

		public override void OnExit ()
		{
			// Clearing the flag on exit keeps the boot animation flag from staying set once the
			// mine is armed.
			this.self._animator.SetBool ("Booting", false);
		}
	}

	private class StandByState : StateMachine.State
	{
		private Mine self;
		float _endTime;

		public StandByState (Mine s) { self = s; }

		public override void OnEnter ()
		{
			// The colliders and triggers are switched on only here, so nothing can set off the
			// mine while it is booting.
			this.self.collider.enabled = true;
			this.self.trigger.enabled = true;
			this.self.flyingTrigger.enabled = true;
			// timeToLive counts from arming, not from the drop; once it elapses, Step hands over
			// to the defuse state.
			this._endTime = Time.fixedTime + this.self.timeToLive;
		}

		public override StateMachine.State Step ()
		{
			if (Time.fixedTime >= this._endTime) 
			{
				return this.self._defuseState;
			}

			return this;
		}

		public override void OnExit ()
		{
			// Only the two triggers are turned off on exit; the main collider stays enabled.
			this.self.trigger.enabled = false;
			this.self.flyingTrigger.enabled = false;
		}

		public void OnStepStay (GameObject gameObject)
		{
			// On est en position fixe
			// On explose si un player a les pieds dessus
			if (Attack.Hurt (AttackType.POWER_UP_MINE, gameObject, this.self.gameObject).HasValue) 
			{
				this.self.currentState = this.self.Exploding ();
			}
		}

		public void OnTriggerEnter (GameObject gameObject)
		{
			// On est en mode engin volant
			// On explose si un engin volant a une de ses extremites dessus
			if (gameObject.GetComponent<Flying> () == false) 
			{
				return;
			}
			if (Attack.Hurt (AttackType.POWER_UP_MINE, gameObject, this.self.gameObject).HasValue) 
			{
				this.self.currentState = this.self.Exploding ();
			}
		}
	}

	private class ExplodeState : StateMachine.State
	{
		private Mine self;
		float _endTime;

		public ExplodeState (Mine s) { self = s; }

		public override void OnEnter ()
		{
			base.OnEnter ();

			this.self._animator.SetTrigger ("Explode");

			if (this.self.explodeSound != null) 
			{
				this.self.explodeSound.Play (0);
			}

			this._endTime = Time.fixedTime + this.self.explodeDuration;
			this.self.SetDead ();
		}

		public override StateMachine.State Step ()
		{
			// Step never returns another state, so the mine stays here until it is deactivated
			// after explodeDuration.
			if (this._endTime <= Time.fixedTime) 
			{
				this.self.gameObject.SetActive (false);
			}

			return this;
		}
	};

	private class DefuseState : StateMachine.State
	{
		private Mine self;
		float _endTime;

		public DefuseState (Mine s) { self = s; }

		public override void OnEnter ()
		{
			base.OnEnter ();

			this.self._animator.SetTrigger ("Defuse");
			this._endTime = Time.fixedTime + this.self.defuseDuration;

			this.self.SetDead ();
		}

		public override StateMachine.State Step ()
		{
			// As in the explode state, the object is deactivated once defuseDuration has passed,
			// while Step keeps returning this state.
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

		this.trigger = this.GetChildComponent<Collider2D> ("Trigger");
		this.flyingTrigger = this.GetChildComponent<Collider2D> ("FlyingTrigger");
		this.explodeSound = this.GetChildComponent<Sound> ("ExplodeSound");
		this.bootSound = this.GetChildComponent<Sound> ("BootSound");

		this._bootState = new BootState (this);
		this._standByState = new StandByState (this);
		this._explodeState = new ExplodeState (this);
		this._defuseState = new DefuseState (this);

		// On change l'ordre de tri pour les sprites
		SortingGroup sortGroup = this.GetComponent<SortingGroup> ();
		// Setting one order on the SortingGroup makes all the mine's child sprites sort together.
		sortGroup.sortingOrder = SpriteOrder.GetOrder ();
	}

	protected override void OnStart()
	{
		base.OnStart ();

		// The triggers start disabled so that a falling or booting mine cannot react to contacts
		// before stand-by enables them.
		this.trigger.enabled = false;
		this.flyingTrigger.enabled = false;

		currentState = null;
	}

	#endregion

	#region Droppable implementation

	protected override void OnHitGround ()
	{
		// Booting starts only from the idle state, so later ground hits do not reset the sequence.
		if (this.currentState == null) 
		{
			this.currentState = this.Booting ();
		}
	}

	#endregion

	#region IStepListener implementation

	public void OnStepEnter (GameObject gameObject)
	{
	}

	public void OnStepStay (GameObject gameObject)
	{
		// Step contacts are ignored in every state except stand-by, which is the only armed state.
		StandByState sbState = this.currentState as StandByState;
		if (sbState != null) 
		{
			sbState.OnStepStay (gameObject);
		}
	}

	public void OnStepExit (GameObject gameObject)
	{
	}

	GameObject IStepListener.gameObject 
	{
		get 
		{
			return this.gameObject;
		}
	}

	void OnTriggerEnter2D (Collider2D col)
	{
		StandByState sbState = this.currentState as StandByState;
		if (sbState != null) 
		{
			sbState.OnTriggerEnter (col.gameObject);
		}
	}

	#endregion

	#region Mine actions

	public void PlayBootSound ()
	{
		this.bootSound.Play(0);
	}

	// On desamorce la mine
	public void Defuse ()
	{
		// A mine that is already exploding or defusing is left alone, so a blast cannot be cut
		// short and the defuse timer cannot restart. From idle, boot or stand-by, the mine goes
		// straight to defusing.
		if (this.currentState != this._explodeState && this.currentState != this._defuseState) 
		{
			this.currentState = this.Defusing ();
		}
	}
	#endregion
};
