/*
 * Makes a flying actor alternate between random-length pauses and random-length flights toward the
 * nearest active player. The flight speed and target height offset are set on the component. Both
 * states drive the Flying component, and the pause state is installed as its returnState at start.
 * Each flight picks its target once, on entry. If no player is available, the actor goes back to
 * pausing.
 */
using UnityEngine;

public class FlyToPlayerTrait : PeldariaBehaviour {

	public float velocity = 1;
	public float targetOffset;
	public float minFlyTime = 1;
	public float maxFlyTime = 1;
	public float minPauseTime = 1;
	public float maxPauseTime = 1;

	Flying flying;

	protected GameObject GetClosestPlayer() {
		GameObject res = null;
		GameManager.PlayerEnumerator e = GameManager.instance.GetPlayers();
		while (e.MoveNext()) {
			// Avatars that are missing or inactive in the hierarchy are skipped. If every avatar
			// is skipped, the method returns null.
			if (e.Current.avatarGameObject == null ||
				!e.Current.avatarGameObject.activeInHierarchy)
				continue;
			// Squared distances are compared, which gives the same order as true distances without
			// a square root. When two players are equally close, the first one found is kept.
			if (res == null || 
				(transform.position - res.transform.position).sqrMagnitude >
				(transform.position - e.Current.avatarGameObject.transform.position).sqrMagnitude) {
				res = e.Current.avatarGameObject;
			}
		}
		return res;
	}

	protected StateMachine.State Flying() { return _flyingState; }

	protected StateMachine.State Pausing() { return _pauseState; }

	protected override void Awake() {
		base.Awake();
		flying = GetComponent<Flying>();
		_flyingState = new FlyingState(this);
		_pauseState = new PauseState(this);
	}

	protected override void OnStart() {
		base.OnStart();
		flying.returnState = _pauseState;
	}

	FlyingState _flyingState;
	PauseState _pauseState;

	class FlyingState : StateMachine.State {
		FlyToPlayerTrait self;
		float _endTime;
		GameObject _target;

		public FlyingState(FlyToPlayerTrait s) {
			self = s;
		}

		public override void OnEnter() {
			self.flying.SetAnimatorBool("Moving", true);
			// The flight length is uniform between minFlyTime and maxFlyTime. With min 1, max 3
			// and Random.value 0.5, the flight lasts 2 seconds.
			_endTime = Time.fixedTime +
				self.minFlyTime + Random.value * (self.maxFlyTime - self.minFlyTime);
			_target = self.GetClosestPlayer();
		}

		public override StateMachine.State Step() {
			if (Time.fixedTime >= _endTime)
				return self.Pausing();

			// A flight with no target, or whose target object has been destroyed, ends at once in
			// a pause.
			if (_target == null)
				return self.Pausing();

			Vector2 position = self.transform.position;
			Vector2 targetPosition = _target.transform.position;
			targetPosition.y += self.targetOffset;
			Vector2 move = targetPosition - position;
			Vector2 velocity = Vector2.zero;
			// Within 0.2 units the velocity is zero and the facing is kept, so the actor hovers
			// instead of jittering around the target.
			if (Mathf.Abs(move.magnitude) > 0.2f) {
				move.Normalize();
				// The velocity is written in units per second and is not scaled by the tick. The
				// Flying component is left to apply it.
				velocity = move * self.velocity;
				self.flying.direction = move.x > 0;
			}
			self.flying.velocity = velocity;
			return this;
		}

		public override void OnExit() {
			self.flying.SetAnimatorBool("Moving", false);
			// The velocity is zeroed so the actor does not keep drifting during the pause.
			self.flying.velocity = Vector2.zero;
		}
	}

	class PauseState : StateMachine.State {
		FlyToPlayerTrait self;
		float _endTime;

		public PauseState(FlyToPlayerTrait s) {
			self = s;
		}

		public override void OnEnter() {
			// The pause length is drawn the same way, uniform between minPauseTime and
			// maxPauseTime.
			_endTime = Time.fixedTime +
				self.minPauseTime + Random.value * (self.maxPauseTime - self.minPauseTime);
		}

		public override StateMachine.State Step() {
			if (Time.fixedTime >= _endTime)
				return self.Flying();
			return this;
		}
	}

}
