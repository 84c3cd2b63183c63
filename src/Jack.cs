/*
 * Implements a timed flying power: the avatar becomes kinematic, moves freely with the left stick
 * inside fixed bounds, and enables its damage and flower zones. JackPowerState works only through
 * the IJackPowerUser interface, and Jack implements it with its own tuning and child zones. A
 * second state, JackWonPowerState, holds a victory pose and replaces the normal winning state
 * while the power is active.
 */
using UnityEngine;

public class JackPowerState : StateMachine.State
{
    private IJackPowerUser self;
    private float _endTime;

    public JackPowerState(IJackPowerUser s)
    {
        self = s;
    }

    public override void OnEnter()
    {
        self.SetAnimatorNextState("IdleSpell");

        self.isKinematic = true;
        self.isFlying = true;
        self.SetJackDamageZoneEnable(true);

        // Uses fixed time because Step runs on physics steps.
        _endTime = Time.fixedTime + self.GetJackPowerDuration();
    }

    public override StateMachine.State Step()
    {
        // The fraction of time left, from 1 at the start to 0 or below at the end; with a 5 s
        // power and 2 s left it is 0.4.
        float remaining = (_endTime - Time.fixedTime) / self.GetJackPowerDuration();

        self.SetRemainingSuperPower(remaining);

        // At the deadline the avatar respawns, and the null return ends the state, so OnExit
        // restores physics and the zones.
        if (Time.fixedTime >= _endTime)
        {
            self.Respawn(true, false);

            return null;
        }

        float hMove = InputManager.instance.GetAxisPosition(self.controller, GameAxis.LEFT_X);
        float vMove = InputManager.instance.GetAxisPosition(self.controller, GameAxis.LEFT_Y);

        // Horizontal input is mirrored when the CuicuiPower id is non-negative and belongs to
        // another avatar.
        if (CuicuiPower.instance.id >= 0
            && CuicuiPower.instance.id != self.id)
        {
            hMove = -hMove;
        }

        Vector2 displacement = new Vector2(hMove, vMove);
        // Normalizing makes diagonal input no faster than straight input and ignores how far the
        // stick is pushed. Unity turns a near-zero vector into zero, so with no input there is no
        // movement.
        displacement.Normalize();
        displacement *= self.GetJackPowerVelocity() * Time.fixedDeltaTime;

        Vector2 newPosition = self.position + displacement;

        // These bounds keep the flying avatar within a fixed rectangle; the clamp is applied
        // before the move, so the avatar cannot leave it.
        const float minX = -14.5f;
        const float maxX = 14.5f;
        const float minY = -9.5f;
        const float maxY = 8.5f;

        newPosition = new Vector2(Mathf.Clamp(newPosition.x, minX, maxX), Mathf.Clamp(newPosition.y, minY, maxY));

        self.KinematicMove(newPosition, false);

        // With no horizontal input the facing direction stays as it was.
        if (hMove > 0f)
        {
            self.direction = true;
        }
        else if (hMove < 0f)
        {
            self.direction = false;
        }

        return this;
    }

    /// <summary>
    /// Undoes every change made in OnEnter and releases the power, whether the state ended by
    /// timeout or was replaced by another state.
    /// </summary>
    public override void OnExit()
    {
        self.isKinematic = false;
        self.isFlying = false;
        self.SetJackDamageZoneEnable(false);
        self.StopUsingSuperPower();
    }
}

public class Jack : Avatar, IJackPowerUser
{
    [Space]
    public float powerDuration;
    public float powerVelocity;

    private GameObject powerDamageZone;
    private GameObject powerFlowerZone;

    private JackPowerState _superPowerState;
    private JackWonPowerState _powerWonState;

    /// <summary>
    /// Uses Jack directly rather than the interface because it writes the private
    /// _animatorNextState.
    /// </summary>
    private class JackWonPowerState : StateMachine.State
    {
        private Jack self;

        public JackWonPowerState(Jack s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            // Horizontal movement is zeroed on entry, and because Step always returns this, the
            // avatar keeps the pose until something outside replaces the state.
            self.SetHorizontalMove(0);
            self._animatorNextState = "PowerVictory";

            self.isKinematic = true;
            self.isFlying = true;
        }

        public override StateMachine.State Step()
        {
            return this;
        }

        public override void OnExit()
        {
            self.isKinematic = false;
            self.isFlying = false;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        _superPowerState = new JackPowerState(this);
        _powerWonState = new JackWonPowerState(this);

        powerDamageZone = GetChild("PowerDamageZone");
        powerFlowerZone = GetChild("PowerFlowerZone");
    }

    protected override void OnStart()
    {
        base.OnStart();

        powerDamageZone.SetActive(false);
        powerFlowerZone.SetActive(false);

        // The flower zone reports to this avatar's character, so flowers it collects count for
        // this avatar.
        powerFlowerZone.GetComponent<FlowerZone>().character = character;
    }

    protected override StateMachine.State UsingSuperPower(out SuperPowerAnimation animation)
    {
        animation = SuperPowerAnimation.ANIS;

        return _superPowerState;
    }

    public float GetJackPowerDuration()
    {
        return powerDuration;
    }

    public float GetJackPowerVelocity()
    {
        return powerVelocity;
    }

    public void SetJackDamageZoneEnable(bool enable)
    {
        powerDamageZone.SetActive(enable);
        powerFlowerZone.SetActive(enable);
    }

    /// <summary>
    /// When the win comes during the power, the flying pose is kept instead of the normal winning
    /// state.
    /// </summary>
    protected override StateMachine.State Winning()
    {
        if (isUsingSuperPower)
        {
            return (_powerWonState);
        }

        return base.Winning();
    }
}
