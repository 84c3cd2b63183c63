/*
 * Kills its actor when it is hurt by one of the listed attack types or when the CuicuiPower
 * activates. Once the actor is dead it reports NOT_TARGETABLE and ignores Cuicui activation.
 */
using UnityEngine;

public class DieOnHitTrait : PeldariaBehaviour, IHurtable, ICuicuiPowerVictim {
    Actor actor;

    protected override void Awake() {
        base.Awake();
        actor = GetComponent<Actor>();
    }

    public virtual AttackResult OnHurt(AttackType type, GameObject attacker) {
        if (actor.isDead)
            return AttackResult.NOT_TARGETABLE;
        // Only these player-side and power attack types kill. Any other type, such as
        // ENEMY_MISSILE, leaves the actor untouched and reports NOT_TARGETABLE.
        switch (type) {
            case AttackType.POWER_UP_MISSILE:
            case AttackType.POWER_UP_MINE:
            case AttackType.POWER_UP_BOMB:
            case AttackType.KUKU_POWER:
            case AttackType.JACK_POWER:
            case AttackType.TWINS_POWER:
            case AttackType.PLAYER:
            case AttackType.MAID:
                Killable.Kill(gameObject);
                return AttackResult.KILLED;
            default:
                return AttackResult.NOT_TARGETABLE;
        }
    }

    public bool OnCuicuiPowerActivate() {
        if (!actor.isDead) {
            Killable.Kill(gameObject);
            // The return value tells the caller whether this activation actually killed the actor.
            return true;
        }
        return false;
    }
}
