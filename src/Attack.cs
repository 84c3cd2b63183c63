using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

[AutoInitialized]
public static class Attack
{
    private static List<IHurtable> _hurtables;
    private static List<GameObject> _targets;

    static Attack()
    {
        _hurtables = new List<IHurtable>(10);
        _targets = new List<GameObject>(10);
    }

    // Hurts what the target belongs to: null when nothing there can be hurt by this attack
    public static Victim? Hurt(AttackType type, GameObject target, GameObject attacker)
    {
        GameObject handler = ExecuteEvents.GetEventHandler<IHurtable>(target);
        if (handler == null || handler == attacker)
            return null;

        AttackResult result = AttackResult.NOT_TARGETABLE;
        handler.GetComponents<IHurtable>(_hurtables);
        IHurtable[] hurtables = _hurtables.ToArray();
        _hurtables.Clear();

        for (int i = 0; i < hurtables.Length; ++i)
        {
            AttackResult r = hurtables[i].OnHurt(type, attacker);
            if (r > result)
                result = r;
        }

        if (result == AttackResult.NOT_TARGETABLE)
            return null;

        Victim victim;
        victim.gameObject = handler;
        victim.attackResult = result;
        return victim;
    }

    // The player's strike: every body along the direction, over the range, within the width
    public static void StraightStrike(AttackType type, GameObject attacker, Vector2 origin, Vector2 direction, float range, float width)
    {
        Collisions.Enumerator hits = Collisions.BoxCastAll(Layers.Body, null, origin, direction, range, new Vector2(0.01f, width), true);
        HurtAll(type, attacker, hits);
    }

    // Every body in the circle (and the angle around the direction); with rayCheck, walls shelter them
    public static void Explosion(AttackType type, GameObject attacker, Vector2 center, float radius, bool rayCheck, Vector2 direction, float angle)
    {
        Collisions.Enumerator hits;
        if (rayCheck)
            hits = Collisions.CircleOverlapRayCheckAll(Layers.Body, null, Layers.Wall, Layers.WallTags, center, radius, direction, angle);
        else
            hits = Collisions.CircleOverlapAll(Layers.Body, null, center, radius, direction, angle);
        HurtAll(type, attacker, hits);
    }

    private static void HurtAll(AttackType type, GameObject attacker, Collisions.Enumerator hits)
    {
        // Collisions reuses its buffer: take the targets out before hurting them
        while (hits.MoveNext())
        {
            GameObject handler = ExecuteEvents.GetEventHandler<IHurtable>(hits.Current.gameObject);
            if (handler != null && !_targets.Contains(handler))
                _targets.Add(handler);
        }
        GameObject[] targets = _targets.ToArray();
        _targets.Clear();

        for (int i = 0; i < targets.Length; ++i)
        {
            Hurt(type, targets[i], attacker);
        }
    }
}
