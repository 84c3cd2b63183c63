/*
 * Hurts whatever stays inside its trigger on every physics step, with the owner as attacker, and
 * reports a kill through this zone's hierarchy; death silences it until re-enabled.
 */
using UnityEngine;

public class DamageZone : MonoBehaviour, IDeathListener {
	public GameObject	owner;
	public AttackType	damageType;
	
	private bool	_dead;
	
	void OnEnable() {
		_dead = false;
	}

	void OnTriggerStay2D(Collider2D col) {
		if (_dead) {
			return;
		}
		
		Victim? result = Attack.Hurt(damageType, col.gameObject, owner);

		if (result != null && result.Value.attackResult == AttackResult.KILLED) {
			KillNotifier.NotifyKilled(gameObject);
		}
	}

	public void OnDeath() {
		_dead = true;
	}
}
