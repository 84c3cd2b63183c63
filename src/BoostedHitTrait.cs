/*
 * Makes the paralyze-on-hit behaviour ignore MAID attacks while the actor's IBoosted reports
 * boosted. Every other case is passed to ParalizeOnHitTrait.
 */
using UnityEngine;

public class BoostedHitTrait : ParalizeOnHitTrait
{
    private IBoosted _parent;

    protected override void Awake()
    {
        base.Awake();
        _parent = actor.gameObject.GetComponent<IBoosted>();
    }

    public override AttackResult OnHurt(AttackType type, GameObject attacker)
    {
        if (type == AttackType.MAID && _parent.boosted)
            return AttackResult.NOT_TARGETABLE;
        return base.OnHurt(type, attacker);
    }
}
