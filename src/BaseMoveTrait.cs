/*
 * Supplies a character's movement tuning for ground, air and falling. Ground values change when
 * the attached Character reports mud or ice, and only if the matching flag is set. The Character
 * is fetched in Awake, so the ground getters need Awake to have run first. Subclasses supply the
 * Moving state, and any getter can be overridden.
 */
using UnityEngine;

public abstract class BaseMoveTrait : PeldariaBehaviour, IMoveTrait
{
    public float normalGroundVelocity;
    public float normalGroundAcceleration;
    public float normalGroundDeceleration;
    [Space]
    public float normalAirVelocity;
    public float normalAirAcceleration;
    public float normalAirDeceleration;
    [Space]
    public bool affectedByMud;
    public float mudGroundVelocity;
    public float mudGroundAcceleration;
    public float mudGroundDeceleration;
    [Space]
    public bool affectedByIce;
    public float iceGroundVelocity;
    public float iceGroundAcceleration;
    public float iceGroundDeceleration;
    [Space]
    public float gravity;
    public float maxFallVelocity;
    [Space]
    private Character _character;

    public abstract StateMachine.State Moving();

    protected override void Awake()
    {
        base.Awake();

        // The ground getters read isOnMud and isOnIce through this reference, so it must be found
        // on the same GameObject.
        _character = GetComponent<Character>();
    }

    public Character character
    {
        get { return _character; }
    }

    /// <summary>
    /// Mud is checked before ice, so a character on both with both flags set gets the mud value;
    /// with neither flag set the surface is ignored.
    /// </summary>
    public virtual float GetGroundVelocity()
    {
        if (affectedByMud && character.isOnMud)
            return mudGroundVelocity;

        if (affectedByIce && character.isOnIce)
            return iceGroundVelocity;

        return normalGroundVelocity;
    }

    public virtual float GetGroundAcceleration()
    {
        if (affectedByMud && character.isOnMud)
            return mudGroundAcceleration;

        if (affectedByIce && character.isOnIce)
            return iceGroundAcceleration;

        return normalGroundAcceleration;
    }

    public virtual float GetGroundDeceleration()
    {
        if (affectedByMud && character.isOnMud)
            return mudGroundDeceleration;

        if (affectedByIce && character.isOnIce)
            return iceGroundDeceleration;

        return normalGroundDeceleration;
    }

    /// <summary>
    /// Air values have no mud or ice variants, whatever surface the character stands on.
    /// </summary>
    public virtual float GetAirVelocity()
    {
        return normalAirVelocity;
    }

    public virtual float GetAirAcceleration()
    {
        return normalAirAcceleration;
    }

    public virtual float GetAirDeceleration()
    {
        return normalAirDeceleration;
    }

    public virtual float GetGravity()
    {
        return gravity;
    }

    public virtual float GetMaxFallVelocity()
    {
        return maxFallVelocity;
    }
}
