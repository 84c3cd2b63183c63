/*
 * Gives this avatar a timed power that enables a damage zone and counts the time down in
 * FixedUpdate rather than in a separate state. The remaining fraction is reported every physics
 * step, and the zone is disabled and the power released when the timer reaches zero or the avatar
 * wins.
 */
using UnityEngine;

public class Reglisse : Avatar
{
    [Space]
    public float powerDuration;

    private GameObject powerDamageZone;

    private float _superPowerRemainingTime;

    protected override void Awake()
    {
        base.Awake();

        powerDamageZone = GetChild("PowerDamageZone");
    }

    protected override StateMachine.State UsingSuperPower(out SuperPowerAnimation animation)
    {
        animation = SuperPowerAnimation.REGLISSE;

        powerDamageZone.SetActive(true);
        _superPowerRemainingTime = powerDuration;

        // A null state keeps the avatar in its normal states; the power runs only through the
        // timer in FixedUpdate.
        return null;
    }

    protected override void OnStart()
    {
        base.OnStart();

        _superPowerRemainingTime = 0;
        powerDamageZone.SetActive(false);
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        if (_superPowerRemainingTime > 0f)
        {
            // Max keeps the timer from going below zero, so with a 3 s power and a 0.02 s step it
            // falls 3, 2.98, and so on until it is exactly 0.
            _superPowerRemainingTime = Mathf.Max(_superPowerRemainingTime - Time.fixedDeltaTime, 0f);
            SetRemainingSuperPower(_superPowerRemainingTime / powerDuration);

            // Because the subtraction above is floored at zero, this test is met on the step that
            // empties the timer.
            if (Mathf.Approximately(_superPowerRemainingTime, 0f))
            {
                powerDamageZone.SetActive(false);
                StopUsingSuperPower();
            }
        }
    }

    /// <summary>
    /// The zone and power are released here, but _superPowerRemainingTime is not cleared, so
    /// FixedUpdate keeps counting it down.
    /// </summary>
    protected override StateMachine.State Winning()
    {
        if (isUsingSuperPower)
        {
            powerDamageZone.SetActive(false);
            StopUsingSuperPower();
        }

        return base.Winning();
    }
}
