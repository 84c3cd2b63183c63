/*
 * Implements a timed power as a coroutine state that changes the avatar's gravity, air and ground
 * tuning, enables a damage zone, and allows jumps and drops with the ladder button. KukuPowerState
 * works only through the IKukuPowerUser interface; Kuku supplies the tuning values and forwards
 * flower claims to the state while it is current. The loop applies the power values again on every
 * step and yields this state until the duration runs out, then yields the avatar's return state.
 */
using System.Collections;
using UnityEngine;

public class KukuPowerState : StateMachine.CoroutineState
{
    private IKukuPowerUser self;
    private int _nbFlowerClaimed;

    public KukuPowerState(IKukuPowerUser s)
    {
        self = s;
    }

    /// <summary>
    /// A drop is allowed only above y = -7 and when no wall is directly below.
    /// </summary>
    private bool CanJumpDown()
    {
        return (self.position.y > -7f && !self.hasWallBelow);
    }

    public override IEnumerator Coroutine()
    {
        self.SetAnimatorNextState("IdleSpell");

        // The first yield holds the spell animation for one step before the power takes effect.
        yield return this;

        // The flower count is reset each time the power starts.
        _nbFlowerClaimed = 0;

        self.SetKukuPowerDamageZoneEnable(true);

        // Each pass of the loop below is one step of the state, so the deadline is measured in
        // fixed time.
        float endTime = Time.fixedTime + self.GetKukuPowerDuration();

        while (Time.fixedTime < endTime)
        {
            float remaining = (endTime - Time.fixedTime) / self.GetKukuPowerDuration();

            self.SetRemainingSuperPower(remaining);

            if (self.powerUpButtonPressed && self.canUsePowerUp)
            {
                self.UsePowerUp();
            }

            float hMove = InputManager.instance.GetAxisPosition(self.controller, GameAxis.LEFT_X);
            float vMove = InputManager.instance.GetAxisPosition(self.controller, GameAxis.LEFT_Y);

            if (CuicuiPower.instance.id >= 0
                && CuicuiPower.instance.id != self.id)
            {
                hMove = -hMove;
            }

            // The power values are written again on every step, so anything that changes these
            // fields during the power is overwritten on the next pass.
            self.fallAcceleration = self.GetKukuPowerGravity();
            self.fallVelocityLimit = self.GetKukuPowerMaxFallVelocity();

            self.airNominalVelocity = self.GetKukuPowerAirVelocity();
            self.airAcceleration = self.GetKukuPowerAirAcceleration();
            self.airDeceleration = self.GetKukuPowerAirDeceleration();

            self.groundNominalVelocity = self.GetKukuPowerGroundVelocity();
            self.groundAcceleration = self.GetKukuPowerGroundAcceleration();
            self.groundDeceleration = self.GetKukuPowerGroundDeceleration();

            // With no horizontal input the facing direction stays as it was.
            if (hMove > 0f)
            {
                self.direction = true;
            }
            else if (hMove < 0f)
            {
                self.direction = false;
            }

            // The speed is the absolute stick value; direction is set separately above.
            self.SetHorizontalMove(Mathf.Abs(hMove));

            // The button only acts on the ground: down drops through the floor below, and any
            // other vertical input gives a jump impulse.
            if (self.ladderButtonPressed && self.isOnGround)
            {
                if (vMove < 0f)
                {
                    if (CanJumpDown())
                    {
                        Vector2 position = self.position;
                        // Snaps below the current whole-unit row by half the extents; at y = 3.4
                        // with extents.y = 1 the target is 3 - 0.5 = 2.5.
                        position.y = Mathf.Floor(position.y) - self.extents.y / 2f;

                        self.isKinematic = true;
                        self.KinematicMove(position, false);

                        // The avatar stays kinematic for one step so the teleport is not undone by
                        // physics, then physics is turned back on.
                        yield return this;

                        self.isKinematic = false;

                        // continue skips the achievement check and the yield at the end of the
                        // loop, since one step has already been yielded.
                        continue;
                    }
                }
                else
                {
                    self.ApplyImpulse(new Vector2(0f, self.GetKukuPowerJumpImpulse()));
                }
            }

            // The check runs on every step, so once the count reaches the target the unlock call
            // repeats until the power ends.
            if (_nbFlowerClaimed >= self.GetNbFlowerForAch() && GameManager.instance.playMode == PlayMode.COOP)
            {
                Achievement.Unlock("ACH_SPRALINE");
            }

            yield return this;
        }

        // After the deadline, yielding the return state leaves the power; OnExit then disables the
        // zone and releases the power.
        yield return self.returnState;
    }

    public void OnFlowerClaimed()
    {
        _nbFlowerClaimed++;
    }

    public override void OnExit()
    {
        self.SetKukuPowerDamageZoneEnable(false);
        self.StopUsingSuperPower();
    }
}

public class Kuku : Avatar, IKukuPowerUser
{
    [Space]
    public float powerDuration;
    public float powerGravity;
    public float powerJumpImpulse;
    public float powerMaxFallVelocity;
    public float powerAirVelocity;
    public float powerAirAcceleration;
    public float powerAirDeceleration;
    public float powerGroundVelocity;
    public float powerGroundAcceleration;
    public float powerGroundDeceleration;
    public int nbFlowerForAch;

    private GameObject powerDamageZone;
    private KukuPowerState _superPowerState;

    protected override void Awake()
    {
        base.Awake();

        _superPowerState = new KukuPowerState(this);

        powerDamageZone = GetChild("PowerDamageZone");
    }

    protected override void OnStart()
    {
        base.OnStart();

        powerDamageZone.SetActive(false);
    }

    protected override void OnFlowerClaimed()
    {
        // Flowers count toward the power achievement only while the power state is current.
        if (currentState == (_superPowerState))
        {
            _superPowerState.OnFlowerClaimed();
        }
    }

    protected override StateMachine.State UsingSuperPower(out SuperPowerAnimation animation)
    {
        animation = SuperPowerAnimation.PRALINE;

        return _superPowerState;
    }

    public int GetNbFlowerForAch()
    {
        return nbFlowerForAch;
    }

    public float GetKukuPowerDuration()
    {
        return powerDuration;
    }

    public float GetKukuPowerGravity()
    {
        return powerGravity;
    }

    public float GetKukuPowerJumpImpulse()
    {
        return powerJumpImpulse;
    }

    public float GetKukuPowerMaxFallVelocity()
    {
        return powerMaxFallVelocity;
    }

    public float GetKukuPowerAirVelocity()
    {
        return powerAirVelocity;
    }

    public float GetKukuPowerAirAcceleration()
    {
        return powerAirAcceleration;
    }

    public float GetKukuPowerAirDeceleration()
    {
        return powerAirDeceleration;
    }

    public float GetKukuPowerGroundVelocity()
    {
        return powerGroundVelocity;
    }

    public float GetKukuPowerGroundAcceleration()
    {
        return powerGroundAcceleration;
    }

    public float GetKukuPowerGroundDeceleration()
    {
        return powerGroundDeceleration;
    }

    public void SetKukuPowerDamageZoneEnable(bool enable)
    {
        powerDamageZone.SetActive(enable);
    }
}
