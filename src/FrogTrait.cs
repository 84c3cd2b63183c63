/*
 * Moves a frog enemy that wanders along floors and jumps up or drops down between platforms tagged
 * Floor. It has no attack, appear or taunt states. Awake creates the move, jump-up and jump-down
 * states, and OnStart makes the move state character.returnState with a random first cooldown. A
 * single _remainingCooldownTime is shared by all three states. The move state counts it down, and
 * when it reaches zero on the ground, probes above and below with box casts to pick a jump. Each
 * jump coroutine rerolls the cooldown after recovery and yields Moving(). Hits of some types,
 * kills and the power callback also reroll it.
 */
using System.Collections;
using UnityEngine;

public class FrogTrait : BaseMoveTrait, IHurtable, IKillListener, ICuicuiPowerVictim {

	public float jumpImpulse, jumpPrepareTime, jumpRecoveryTime, jumpMinCooldown, jumpMaxCooldown;
	
	const float jumpDownMin = -7.0f, jumpUpMax = 7.0f;

	protected MoveState _moveState;
	protected JumpUpState _jumpUpState;
	protected JumpDownState _jumpDownState;

	/// <summary>
	/// Seconds until the next jump attempt. Only MoveState.Step decrements it, so it freezes during
	/// jumps.
	/// </summary>
	protected float _remainingCooldownTime;

	protected override void Awake() {
		base.Awake();
		_moveState = new MoveState(this);
		_jumpUpState = new JumpUpState(this);
		_jumpDownState = new JumpDownState(this);
	}

	protected override void OnStart() {
		base.OnStart();
		character.returnState = _moveState;
		_remainingCooldownTime = Random.Range(jumpMinCooldown, jumpMaxCooldown);
	}

	public AttackResult OnHurt(AttackType type, GameObject attacker) {
		// Immun to tongue
		if (type == AttackType.KNOCK || type == AttackType.MAID || type == AttackType.KUKU_POWER) {
			// These attack types push the next jump back; the frog is reported untargetable for
			// every attack type.
			_remainingCooldownTime = Random.Range(jumpMinCooldown, jumpMaxCooldown);
		}
		return AttackResult.NOT_TARGETABLE;
	}

	public void OnKilled() {
		// Every kill notification rerolls the jump delay; dead state is not checked here.
		_remainingCooldownTime = Random.Range(jumpMinCooldown, jumpMaxCooldown);
	}

	public bool OnCuicuiPowerActivate() {
		_remainingCooldownTime = Random.Range(jumpMinCooldown, jumpMaxCooldown);
		return false;
	}

	public override StateMachine.State Moving() {
		// Arms a one-time facing reroll for the move state's next step.
		_moveState.canTurn = true;
		return _moveState;
	}

	public StateMachine.State JumpingUp() {
		return _jumpUpState;
	}

	public StateMachine.State JumpingDown() {
		return _jumpDownState;
	}

	protected class MoveState : BaseMoveState {

		public bool canTurn;

		public FrogTrait self { get { return (FrogTrait)av; } }

		bool _wasOnGround;
		bool _wasFacingPit;

		public MoveState(FrogTrait s) : base(s) { }

		public override void OnEnter() {
			_wasOnGround = self.character.isOnGround;
		}

		public override StateMachine.State Step() {
			base.Step();
			if (self._remainingCooldownTime > 0) {
				// Counts down by fixedDeltaTime and clamps at zero, for example 0.03, then 0.01,
				// then 0 with 0.02 steps.
				self._remainingCooldownTime = Mathf.Max(self._remainingCooldownTime - Time.fixedDeltaTime, 0);
			}
			// Check if a direction is free of obstacles before making a random choice
			if (self._remainingCooldownTime <= 0 && self.character.isOnGround == true) {
				// Up needs at least one hit within 3.5 above floor(y)+1, all tagged Floor. Down
				// needs the closest terrain within 4 below floor(y) to be tagged Floor.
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
					start2.y = Mathf.Floor(start2.y);
					var floor2 = Collisions.BoxCastClosest(Layers.Terrain, null, start2, Vector2.down, 4, new Vector2(self.character.extents.x * 2, 0.01f), false);
					if (floor2 != null) {
						if (floor2.Value.collider.CompareTag("Floor")) {
							canJumpDown = true;
						}
					}
				}
				// The coin flip only matters when both jumps are possible. If neither is, the
				// probe repeats next step.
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
				self.character.SetHorizontalMove(0.0f);
				return this;
			}
			// Reroll direction
			if (_wasOnGround == false || canTurn == true) {
				// Rolls once after landing in this state or re-entry through Moving().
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
					// Remembering the pit limits the reroll to the first step at that edge.
					self.character.direction = Rand.Bool();
				}
				_wasFacingPit = true;
			}
			else {
				_wasFacingPit = false;
			}
			self.character.SetHorizontalMove(1.0f);
			return this;
		}
	}

	protected class JumpUpState : StateMachine.CoroutineState {
		FrogTrait self;

		public JumpUpState(FrogTrait s) {
			self = s;
		}

		public override void OnEnter() {
			base.OnEnter();
			self.character.ClearMove();
		}

		public override IEnumerator Coroutine() {
			// This frog uses the PreSkill and Skill animator states for its jumps.
			self.character.SetAnimatorNextState("PreSkill");
			var endTime = Time.fixedTime + self.jumpPrepareTime;
			while (Time.fixedTime < endTime) {
				yield return this;
			}
			// Jump
			self.character.SetAnimatorNextState("Skill");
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
			// The cooldown is rerolled only after recovery ends.
			self._remainingCooldownTime = Random.Range(self.jumpMinCooldown, self.jumpMaxCooldown);
			yield return self.Moving();
		}
	}

	protected class JumpDownState : StateMachine.CoroutineState {
		FrogTrait self;

		public JumpDownState(FrogTrait s) {
			self = s;
		}

		public override void OnEnter() {
			base.OnEnter();
			self.character.ClearMove();
		}

		public override IEnumerator Coroutine() {
			self.character.SetAnimatorNextState("PreSkill");
			var endTime = Time.fixedTime + self.jumpPrepareTime;
			while (Time.fixedTime < endTime) {
				yield return this;
			}
			self.character.SetAnimatorNextState("Skill");
			Vector2 position = self.character.position;
			// Teleports half the body's y extent below the integer floor line, for example y = 2.3
			// and extents.y = 0.8 give 1.6. Gravity then finishes the drop.
			position.y = Mathf.Floor(position.y) - self.character.extents.y / 2.0f;
			self.character.isKinematic = true;
			self.character.KinematicMove(position, false);
			yield return this;
			self.character.isKinematic = false;
			while (self.character.isOnGround == false) {
				yield return this;
			}
			endTime = Time.fixedTime + self.jumpRecoveryTime;
			while (Time.fixedTime < endTime) {
				yield return this;
			}
			self._remainingCooldownTime = Random.Range(self.jumpMinCooldown, self.jumpMaxCooldown);
			yield return self.Moving();
		}

		public override void OnInterrupt() {
			// Restores physics if the drop is interrupted during its kinematic step.
			self.character.isKinematic = false;
		}
	}
}
