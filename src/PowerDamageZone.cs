/*
 * Attempts one hit per object entering its trigger, with the owner as attacker, and plays the
 * sound for any result other than FAILED; OnDeath stops hits until re-enabled.
 */
using UnityEngine;

public class PowerDamageZone : MonoBehaviour, IDeathListener {
	public GameObject	owner;
	public AttackType	damageType;
	public Sound		sound;
	
	private bool	_dead;
	
	void OnEnable() {
		_dead = false;
	}

	void OnTriggerEnter2D(Collider2D col) {
		if (_dead) {
			return;
		}
		
		Victim? result = Attack.Hurt(damageType, col.gameObject, owner);

		if (result != null && result.Value.attackResult != AttackResult.FAILED && sound != null) {
			sound.Play(0f);
		}
	}

	public void OnDeath() {
		_dead = true;
	}
}
