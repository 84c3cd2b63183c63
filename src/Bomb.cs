/*
 * A dropped bomb that stays idle until it lands, then boots for a delay, explodes around its Boom
 * child and finally deactivates. OnStart clears the state, and OnHitGround starts booting only
 * when no state is set. From then on, each state's Step returns either itself or the next state.
 */
using UnityEngine;

public class Bomb : Droppable
{
	// Bombe / Bomb

	public float bootTime = 1;
	public float radius = 1;

	public float explodeDuration;

	// Variables locales

	private Sound bootSound;
	private Sound explodeSound;
	private Transform boom;

	protected StateMachine.State Booting () { return _bootState; }
	protected StateMachine.State Exploding () { return _explodeState; }

	private BootState _bootState;
	private ExplodeState _explodeState;

	private class BootState : StateMachine.State
	{
		private Bomb self;
		float _endTime;

		public BootState (Bomb s) { self = s; }

		public override void OnEnter ()
		{
			// The deadline is measured in fixed time: with bootTime 1 and fixedTime 12.0, the
			// first step at or after 13.0 hands over to exploding.
			_endTime = Time.fixedTime + self.bootTime;
			self._animator.SetBool ("Booting", true);
			self.bootSound.Play (0);
		}

		public override StateMachine.State Step ()
		{
			if (Time.fixedTime < _endTime) 
			{
				return this;
			}

			return self.Exploding ();
		}
	}

	private class ExplodeState : StateMachine.State
	{
		private Bomb self;
		float _endTime;

		public ExplodeState (Bomb s) { self = s; }

		public override void OnEnter ()
		{
			base.OnEnter ();

			self._animator.SetTrigger ("Explode");

			if (self.explodeSound != null) 
			{
				self.explodeSound.Play (0);
			}

			// The blast is centred on the Boom child, not on the bomb's own transform, and uses
			// radius as its extent.
			Attack.Explosion (AttackType.POWER_UP_BOMB, self.gameObject, self.boom.position, self.radius, false, Vector2.zero, 0.0f);

			_endTime = Time.fixedTime + self.explodeDuration;

			self.SetDead ();
		}

		public override StateMachine.State Step ()
		{
			// Step always returns this state, so the bomb only leaves play by being deactivated
			// once explodeDuration has passed.
			if (_endTime <= Time.fixedTime) 
			{
				self.gameObject.SetActive (false);
			}

			return this;
		}
	};

	#region Actor implementation

	protected override void Awake ()
	{
		base.Awake ();

		this.bootSound = this.GetChildComponent<Sound> ("BootSound");
		this.explodeSound = this.GetChildComponent<Sound> ("ExplodeSound");
		this.boom = this.GetChildComponent<Transform> ("Boom");

		this._bootState = new BootState (this);
		this._explodeState = new ExplodeState (this);

		// On change l'ordre de tri pour les sprites
		SpriteRenderer spriteRend1 = this.GetChildComponent<SpriteRenderer> ("Base");
		SpriteRenderer spriteRend2 = this.GetChildComponent<SpriteRenderer> ("Bomb");
		// Both sprites get the same order so that the base and the body sort as one unit.
		int order = SpriteOrder.GetOrder ();
		spriteRend1.sortingOrder = order;
		spriteRend2.sortingOrder = order;
	}

	protected override void OnStart()
	{
		base.OnStart ();

		currentState = null;
	}

	#endregion

	#region Droppable implementation

	protected override void OnHitGround ()
	{
		// The null check keeps later ground hits from restarting the boot timer.
		if (this.currentState == null) 
		{
			this.currentState = this.Booting ();
		}
	}

	#endregion
};
