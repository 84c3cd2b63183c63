/*
 * Drives a frog enemy through nested state objects for appearing, wandering, tongue attacks,
 * jumping up, jumping down and taunting. All of these states read and write shared cooldown timers
 * and a taunt flag on the owning trait. Awake builds every state and caches the tongue and tail
 * children with the tongue's rest transform. OnStart then makes the move state
 * character.returnState and enters the appear state. The move state is the hub: each fixed step it
 * counts down both cooldowns, then checks in order for a queued taunt, a live player ahead, and a
 * free jump, before walking. The attack and jump coroutines end by yielding Moving(). OnHurt
 * always reports NOT_TARGETABLE.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

public class FrogTongueTrait : BaseMoveTrait, IHurtable, IKillListener, ICuicuiPowerVictim {

	/// <summary>
	/// Times are seconds compared against Time.fixedTime. Each jump cooldown is a fresh
	/// Random.Range draw between jumpMinCooldown and jumpMaxCooldown.
	/// </summary>
	public float jumpImpulse, jumpPrepareTime, jumpRecoveryTime, jumpMinCooldown, jumpMaxCooldown;
	public float tonguePrepareTime, tongueRecoveryTime, tongueAttackTime, tongueCooldown;
	public float sightRange, tongueRange;

	[Space]
	public float tauntTime;

	/// <summary>
	/// Jumping up is only tried while position.y is below jumpUpMax, and jumping down only while it
	/// is above jumpDownMin, which keeps the frog in that vertical band.
	/// </summary>
	const float jumpDownMin = -7f, jumpUpMax = 7f;

	protected GameObject tongue;
	protected SpriteRenderer tail;

	AppearState _appearState;
	MoveState _moveState;
	JumpUpState _jumpUpState;
	JumpDownState _jumpDownState;
	TongueState _tongueState;

	TauntState _tauntState;
	TauntFallState _tauntFallState;

	/// <summary>
	/// Only MoveState.Step decrements these, so both timers freeze while any other state is
	/// running.
	/// </summary>
	float _jumpRemainingCooldownTime, _tongueRemainingCooldownTime;
	/// <summary>
	/// Rest local position and scale of the tongue, captured in Awake. The attack lerps away from
	/// and back to these, and both the attack's end and OnInterrupt snap back to them.
	/// </summary>
	Vector2 _tonguePosition, _tongueScale;

	/// <summary>
	/// Set by OnKilled and read only by MoveState, which routes to a taunt; TauntState.OnEnter
	/// clears it.
	/// </summary>
	bool _mustTaunt;

	public override StateMachine.State Moving() {
		// Makes the move state reroll its facing on its first step after coming back from another
		// state.
		_moveState.canTurn = true;
		return _moveState;
	}

	public StateMachine.State Tonguing() {
		return _tongueState;
	}

	public StateMachine.State JumpingUp() {
		return _jumpUpState;
	}

	public StateMachine.State JumpingDown() {
		return _jumpDownState;
	}

	protected override void Awake() {
		base.Awake();
		_appearState = new AppearState(this);
		_moveState = new MoveState(this);
		_tongueState = new TongueState(this);
		_jumpUpState = new JumpUpState(this);
		_jumpDownState = new JumpDownState(this);
		_tauntState = new TauntState(this);
		_tauntFallState = new TauntFallState(this);
		tongue = GetChild("Pivot/Tongue");
		tail = GetChildComponent<SpriteRenderer>("Pivot/Tail");
		_tonguePosition = tongue.transform.localPosition;
		_tongueScale = tongue.transform.localScale;
		GetComponent<SortingGroup>().sortingOrder = SpriteOrder.GetOrder();
	}

	protected override void OnStart() {
		base.OnStart();
		character.returnState = _moveState;
		character.currentState = _appearState;
		_tongueRemainingCooldownTime = 0;
		// The tongue is ready at once, while the first jump waits a random cooldown.
		_jumpRemainingCooldownTime = Random.Range(jumpMinCooldown, jumpMaxCooldown);
		_mustTaunt = false;
		// Both stay hidden until the tongue attack extends them.
		tongue.SetActive(false);
		tail.gameObject.SetActive(false);
	}

	public AttackResult OnHurt(AttackType type, GameObject attacker) {
		// Immun to tongue
		if (type == AttackType.KNOCK || type == AttackType.MAID || type == AttackType.KUKU_POWER) {
			// These attack types push the next jump back with a new random cooldown; other types
			// change nothing.
			_jumpRemainingCooldownTime = Random.Range(jumpMinCooldown, jumpMaxCooldown);
		}
		return AttackResult.NOT_TARGETABLE;
	}

	public void OnKilled() {
		// A kill while not taunting queues a taunt. It takes effect only when the move state next
		// steps, so a kill during a jump or attack waits until that state finishes.
		if (character.isDead == true) { return; }
		if (character.currentState != _tauntState) {
			_mustTaunt = true;
		}
	}

	public bool OnCuicuiPowerActivate() {
		// The tongue may fire on the next move step, and the next jump is delayed by a new random
		// cooldown.
		_tongueRemainingCooldownTime = 0;
		_jumpRemainingCooldownTime = Random.Range(jumpMinCooldown, jumpMaxCooldown);
		return false;
	}

	class AppearState : StateMachine.State {
		FrogTongueTrait self;

		public AppearState(FrogTongueTrait s) {
			self = s;
		}

		public override StateMachine.State Step() {
			// Holds the taunt animation while there is no level or it is not playing, then hands
			// over to returnState, which is the move state set in OnStart.
			if (BaseLevel.current == null || BaseLevel.current.playing == false) {
				self.character.SetAnimatorNextState("Taunt");
				self.character.SetAnimatorBool("Taunt", true);
				return this;
			}
			return self.character.returnState;
		}

		public override void OnExit() {
			self.character.SetAnimatorBool("Taunt", false);
		}
	}

	class MoveState : BaseMoveState {

		public bool canTurn;

		public FrogTongueTrait self { get { return (FrogTongueTrait)av; } }

		bool _wasOnGround;
		bool _wasFacingPit;

		public MoveState(FrogTongueTrait s) : base(s) { }

		public override void OnEnter() {
			_wasOnGround = self.character.isOnGround;
		}

		public override StateMachine.State Step() {
			if (self._mustTaunt == true) {
				// The queued taunt overrides every other choice. In the air, it waits in
				// TauntFallState until landing.
				self.character.ClearMove();
				if (self.character.isOnGround == true) {
					return self._tauntState;
				}
				else {
					return self._tauntFallState;
				}
			}
			base.Step();
			if (self._jumpRemainingCooldownTime > 0) {
				// Clamped at zero: for example, 0.05 left with a 0.02 step gives 0.03, then 0.01,
				// then 0.
				self._jumpRemainingCooldownTime = Mathf.Max(self._jumpRemainingCooldownTime - Time.fixedDeltaTime, 0);
			}
			// Cooldwon before tongue attack
			if (self._tongueRemainingCooldownTime > 0) {
				self._tongueRemainingCooldownTime = Mathf.Max(self._tongueRemainingCooldownTime - Time.fixedDeltaTime, 0);
			}
			// Check for player presence while no cooldown
			if (self._tongueRemainingCooldownTime <= 0 && self.character.isOnGround == true) {
				// Casts a ray from 0.7 units above position, sightRange long, in the facing
				// direction. A closest hit whose parent Actor is alive starts the attack, which is
				// only possible on the ground.
				var hit = Collisions.RayCastClosest(
					Layers.Body,
					Layers.PlayerTags,
					(Vector2)self.character.position + new Vector2(0, 0.7f),
					(self.character.direction ? Vector2.right : Vector2.left),
					self.sightRange,
					false);
				if (hit != null) {
					var victim = hit.Value.gameObject.GetComponentInParent<Actor>();
					if (victim != null && victim.isDead == false) {
						return self.Tonguing();
					}
				}
			}
			// Check if a direction is free of obstacles before making a random choice
			if (self._jumpRemainingCooldownTime <= 0 && self.character.isOnGround == true) {
				// Up is allowed only if the upward box cast, 3.5 long and as wide as the
				// character, hits something and every hit is tagged Floor; any other hit vetoes
				// it. For example, y = 2.3 starts the cast at 3.0.
				bool canJumpUp = false;
				bool canJumpDown = false;
				if (self.character.position.y < jumpUpMax) {
					var start1 = self.character.position;
					start1.y = Mathf.Floor(start1.y) + 1;
					var platforms1 = Collisions.BoxCastAll(Layers.Terrain, null, start1, Vector2.up, 3.5f, new Vector2(self.character.extents.x * 2, 0.01f), false);
					while (platforms1.MoveNext() == true) {
						if (platforms1.Current.gameObject.CompareTag("Floor")) {
							canJumpUp = true;
						}
						else {
							canJumpUp = false;
							break;
						}
					}
				}
				if (self.character.position.y > jumpDownMin) {
					var start2 = self.character.position;
					// Down is allowed if the closest terrain within 4 units below floor(y) is
					// tagged Floor. For example, y = 2.3 casts from 2.0 down to -2.0.
					start2.y = Mathf.Floor(start2.y);
					var floor2 = Collisions.BoxCastClosest(Layers.Terrain, null, start2, Vector2.down, 4, new Vector2(self.character.extents.x * 2, 0.01f), false);
					if (floor2 != null) {
						if (floor2.Value.collider.CompareTag("Floor")) {
							canJumpDown = true;
						}
					}
				}
				// Pick a random direction if both are possible, up if possible, then down.
				var tossUpFirst = Rand.Bool();
				if (canJumpUp == true && (canJumpDown == false || tossUpFirst == true)) {
					return self.JumpingUp();
				}
				if (canJumpDown == true && (canJumpUp == false || tossUpFirst == false)) {
					return self.JumpingDown();
				}
			}
			// Not on Floor
			if (self.character.isOnGround == false) {
				// While airborne, horizontal motion stops and the direction logic is skipped.
				self.character.SetHorizontalMove(0.0f);
				return this;
			}
			// Reroll direction
			if (_wasOnGround == false || canTurn == true) {
				// Rolls once after landing in this state or after re-entry through Moving().
				// Clearing both flags prevents a reroll on every step.
				self.character.direction = Rand.Bool();
				_wasOnGround = true;
				canTurn = false;
			}
			// Wall
			if (self.character.IsFacingWall() == true) {
				self.character.direction = !self.character.direction;
			}
			// Pit
			if (self.character.IsFacingPit() == true) {
				// Reroll direction - if just arrived at a new pit.
				if (_wasFacingPit == false) {
					self.character.direction = Rand.Bool();
				}
				// Remembering the pit limits the reroll to the first step the frog faces it.
				_wasFacingPit = true;
			}
			else {
				_wasFacingPit = false;
			}
			self.character.SetHorizontalMove(1.0f);
			return this;
		}
	}

	class TongueState : StateMachine.CoroutineState {
		FrogTongueTrait self;

		public TongueState(FrogTongueTrait s) {
			self = s;
		}

		public override IEnumerator Coroutine() {
			self.character.SetHorizontalMove(0.0f);
			self.character.SetAnimatorNextState("PreSkill");
			var endTime = Time.fixedTime + self.tonguePrepareTime;
			while (Time.fixedTime < endTime) {
				yield return this;
			}
			// Attack
			self.tongue.SetActive(true);
			self.tail.gameObject.SetActive(true);
			self.character.SetAnimatorNextState("Skill");

			// End transform of the extended tongue. For example, rest x 0.5, rest scale 1 and
			// range 4 give an end position of 2.5 and an end scale of 4.5.
			var tongueEndPosition = self._tonguePosition.x + (self.tongueRange / 2);
			var tongueEndScale = (self._tongueScale.x / 2) + self.tongueRange;

			endTime = Time.fixedTime + self.tongueAttackTime / 2;
			while (Time.fixedTime < endTime) {
				// The ratio rises from 0 toward 1 over half of tongueAttackTime. For example, with
				// an attack time of 0.4 and 0.1 s elapsed, 1 - 0.1/0.2 = 0.5.
				var ratio = 1 - ((endTime - Time.fixedTime) / (self.tongueAttackTime / 2));
				var tonguePosition = self.tongue.transform.localPosition;
				tonguePosition.x = Mathf.Lerp(self._tonguePosition.x, tongueEndPosition, ratio);
				self.tongue.transform.localPosition = tonguePosition;
				var tongueScale = self.tongue.transform.localScale;
				tongueScale.x = Mathf.Lerp(self._tongueScale.x, tongueEndScale, ratio);
				self.tongue.transform.localScale = tongueScale;

				Vector2 tailSpriteSize = self.tail.size;
				// The tail sprite's width follows the tongue's x scale, so both stretch together.
				tailSpriteSize.x = tongueScale.x;
				self.tail.size = tailSpriteSize;

				yield return this;
			}
			endTime = Time.fixedTime + self.tongueAttackTime / 2;
			while (Time.fixedTime < endTime) {
				var ratio = 1 - ((endTime - Time.fixedTime) / (self.tongueAttackTime / 2));
				var tonguePosition = self.tongue.transform.localPosition;
				tonguePosition.x = Mathf.Lerp(tongueEndPosition, self._tonguePosition.x, ratio);
				self.tongue.transform.localPosition = tonguePosition;
				var tongueScale = self.tongue.transform.localScale;
				tongueScale.x = Mathf.Lerp(tongueEndScale, self._tongueScale.x, ratio);
				self.tongue.transform.localScale = tongueScale;

				Vector2 tailSpriteSize = self.tail.size;
				tailSpriteSize.x = tongueScale.x;
				self.tail.size = tailSpriteSize;

				yield return this;
			}

			// The lerp loop stops before the ratio reaches 1, so the exact rest values are
			// restored here.
			self.tongue.transform.localPosition = self._tonguePosition;
			self.tongue.transform.localScale = self._tongueScale;
			self.tongue.SetActive(false);
			self.tail.gameObject.SetActive(false);
			// Recover
			endTime = Time.fixedTime + self.tongueRecoveryTime;
			while (Time.fixedTime < endTime) {
				yield return this;
			}
			yield return self.Moving();
		}

		public override void OnInterrupt() {
			// Same restore as the normal ending, so an interrupted attack does not leave the
			// tongue out.
			self.tongue.transform.localPosition = self._tonguePosition;
			self.tongue.transform.localScale = self._tongueScale;
			self.tongue.SetActive(false);
			self.tail.gameObject.SetActive(false);
		}

		public override void OnExit() {
			base.OnExit();
			// The cooldown is armed when the state exits, so the move state cannot fire again
			// until it runs out.
			self._tongueRemainingCooldownTime = self.tongueCooldown;
		}
	}

	class JumpUpState : StateMachine.CoroutineState {
		FrogTongueTrait self;

		public JumpUpState(FrogTongueTrait s) {
			self = s;
		}

		public override void OnEnter() {
			base.OnEnter();
			self.character.ClearMove();
		}

		public override IEnumerator Coroutine() {
			self.character.SetAnimatorNextState("PreJump");
			var endTime = Time.fixedTime + self.jumpPrepareTime;
			while (Time.fixedTime < endTime) {
				yield return this;
			}
			// Jump
			self.character.SetAnimatorNextState("Jump");
			self.character.ApplyImpulse(new Vector2(0, self.jumpImpulse));
			// Check if actually jumped
			yield return this;
			// Wait for landing
			while (self.character.velocity.y > 0.01f || self.character.isOnGround == false) {
				yield return this;
			}
			// Recover
			endTime = Time.fixedTime + self.jumpRecoveryTime;
			while (Time.fixedTime < endTime) {
				yield return this;
			}
			// A fresh cooldown is drawn only after recovery, and it counts down once back in
			// MoveState.
			self._jumpRemainingCooldownTime = Random.Range(self.jumpMinCooldown, self.jumpMaxCooldown);
			yield return self.Moving();
		}
	}

	class JumpDownState : StateMachine.CoroutineState {
		FrogTongueTrait self;

		public JumpDownState(FrogTongueTrait s) {
			self = s;
		}

		public override void OnEnter() {
			base.OnEnter();
			self.character.ClearMove();
		}

		public override IEnumerator Coroutine() {
			self.character.SetAnimatorNextState("PreJump");
			var endTime = Time.fixedTime + self.jumpPrepareTime;
			while (Time.fixedTime < endTime) {
				yield return this;
			}
			self.character.SetAnimatorNextState("Jump");
			Vector2 position = self.character.position;
			// Target is half the body's y extent below the integer floor line. For example, y =
			// 2.3 and extents.y = 0.8 give 1.6.
			position.y = Mathf.Floor(position.y) - self.character.extents.y / 2.0f;
			self.character.isKinematic = true;
			self.character.KinematicMove(position, false);
			yield return this;
			// Kinematic mode lasts one step for the teleport; physics then takes over so the frog
			// falls to the platform below.
			self.character.isKinematic = false;
			while (self.character.isOnGround == false) {
				yield return this;
			}
			endTime = Time.fixedTime + self.jumpRecoveryTime;
			while (Time.fixedTime < endTime) {
				yield return this;
			}
			self._jumpRemainingCooldownTime = Random.Range(self.jumpMinCooldown, self.jumpMaxCooldown);
			yield return self.Moving();
		}

		public override void OnInterrupt() {
			// Restores physics if the drop is cut off during its kinematic step.
			self.character.isKinematic = false;
		}
	}

	class TauntFallState : StateMachine.State {

		FrogTongueTrait self;

		public TauntFallState(FrogTongueTrait s) {
			self = s;
		}
		
		public override StateMachine.State Step() {
			// Waits in the air until grounded, so the taunt always plays on the ground.
			if (self.character.isOnGround == true) {
				return self._tauntState;
			}
			return this;
		}
	}

	class TauntState : StateMachine.State {

		FrogTongueTrait self;

		float _endTime;

		public TauntState(FrogTongueTrait s) {
			self = s;
		}

		public override void OnEnter() {
			// Clearing the flag here, plus OnKilled ignoring kills while in this state, means
			// kills during a taunt do not queue another.
			self._mustTaunt = false;
			self.character.SetAnimatorNextState("Taunt");
			self.character.SetAnimatorBool("Taunt", true);
			_endTime = Time.fixedTime + self.tauntTime;
		}
		
		public override StateMachine.State Step() {
			// After tauntTime, control returns to returnState; OnExit then clears the animator's
			// Taunt flag.
			if (Time.fixedTime > _endTime) {
				return self.character.returnState;
			}
			return this;
		}

		public override void OnExit() {
			self.character.SetAnimatorBool("Taunt", false);
		}
	}
}
