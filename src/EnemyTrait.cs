/*
 * Adds taunting and a level-start appearance to the death handling of DeathTrait. The actor starts
 * in AppearState and taunts until the level is playing, then goes to returnState. When OnKilled is
 * reported, a living actor taunts for tauntTime and then returns to returnState. An airborne
 * character first waits in TauntFallState with the move trait's gravity until it lands.
 */
using UnityEngine;

public class EnemyTrait : DeathTrait, IKillListener {
	public float tauntTime;

	SpriteRenderer spriteRenderer;
	IMoveTrait moveTrait;

	public void OnKilled() {
		// No taunt is started while the actor is dead or while CuicuiPower.instance.id is zero or
		// more.
		if (actor.isDead || CuicuiPower.instance.id >= 0)
			return;
		// If the actor is already taunting, the taunt is not restarted, so its end time is not
		// pushed back.
		if (actor.currentState != _tauntState) {
			Character c = actor as Character;
			if (c != null) {
				// Movement is cleared first, so the actor does not keep walking during the taunt
				// or the fall.
				c.ClearMove();
				if (!c.isOnGround) {
					_tauntFallState.character = c;
					actor.currentState = _tauntFallState;
					return;
				}
			}
			actor.currentState = _tauntState;
		}
	}

	protected override void Awake() {
		base.Awake();
		_appearState = new AppearState(this);
		_tauntState = new TauntState(this);
		_tauntFallState = new TauntFallState(this);
		moveTrait = GetComponent<IMoveTrait>();
		spriteRenderer = this.GetChildComponent<SpriteRenderer>("Pivot/Sprite");
		// Each enemy gets its sorting order from SpriteOrder when it wakes.
		GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder = SpriteOrder.GetOrder();
	}

	protected override void OnStart() {
		actor.currentState = _appearState;
	}

	protected void OnDisable() {
		// On disable the sprite tint is reset to white, so a colour set on the renderer is not
		// kept when the object is reused.
		spriteRenderer.color = Color.white;
	}

	AppearState _appearState;
	TauntState _tauntState;
	TauntFallState _tauntFallState;

	class AppearState : StateMachine.State {
		EnemyTrait self;

		public AppearState(EnemyTrait s) {
			self = s;
		}

		public override StateMachine.State Step() {
			// If there is no current level, or it is not playing, the taunt animation is requested
			// on every Step. Once play begins, the actor goes to its returnState.
			if (BaseLevel.current == null || !BaseLevel.current.playing) {
				self.actor.SetAnimatorNextState("Taunt");
				self.actor.SetAnimatorBool("Taunt", true);
				return this;
			}
			else {
				return self.actor.returnState;
			}
		}

		public override void OnExit() {
			self.actor.SetAnimatorBool("Taunt", false);
		}
	}

	class TauntFallState : StateMachine.State {
		EnemyTrait self;
		public ICharacter character;

		public TauntFallState(EnemyTrait s) {
			self = s;
		}

		public override StateMachine.State Step() {
			if (character != null && self.moveTrait != null) {
				// The move trait's gravity and fall limit are copied onto the character on every
				// tick while it falls.
				character.fallAcceleration = self.moveTrait.GetGravity();
				character.fallVelocityLimit = self.moveTrait.GetMaxFallVelocity();
			}
			if (character.isOnGround)
				return self._tauntState;
			return this;
		}

		public override void OnExit() {
			character = null;
		}
	}

	class TauntState : StateMachine.State {
		EnemyTrait self;
		float _endTime;

		public TauntState(EnemyTrait s) {
			self = s;
		}

		public override void OnEnter() {
			self.actor.SetAnimatorNextState("Taunt");
			self.actor.SetAnimatorBool("Taunt", true);
			_endTime = Time.fixedTime + self.tauntTime;
		}

		public override StateMachine.State Step() {
			// The comparison is strict, so the taunt ends on the first tick after _endTime. With
			// tauntTime 2 entered at 5, that is the first tick after 7.
			if (Time.fixedTime > _endTime)
				return self.actor.returnState;
			return this;
		}

		public override void OnExit() {
			self.actor.SetAnimatorBool("Taunt", false);
		}


	}
}
