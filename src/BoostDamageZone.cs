/*
 * Hurts whatever stays inside this trigger on behalf of owner. It uses boostedDamageType while the
 * owner's IBoosted reports boosted and damageType otherwise, and it reports kills through
 * KillNotifier. OnDeath stops it until the component is enabled again.
 */
using UnityEngine;

public class BoostDamageZone : MonoBehaviour, IDeathListener
{
    public GameObject owner;
    public AttackType damageType;
    public AttackType boostedDamageType;

    private bool _dead;
    private IBoosted _parent;

    private void Awake()
    {
        _parent = owner.GetComponent<IBoosted>();
    }

    private void OnEnable()
    {
        _dead = false;
    }

    private void OnTriggerStay2D(Collider2D col)
    {
        if (_dead)
            return;

        Victim? result;

        if (_parent.boosted)
            result = Attack.Hurt(boostedDamageType, col.gameObject, owner);
        else
            result = Attack.Hurt(damageType, col.gameObject, owner);

        // Attack.Hurt may return no victim, and only a KILLED result is reported.
        if (result.HasValue)
            if (result.Value.attackResult == AttackResult.KILLED)
                KillNotifier.NotifyKilled(gameObject);
    }

    public void OnDeath()
    {
        _dead = true;
    }
}
