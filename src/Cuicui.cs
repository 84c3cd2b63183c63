/*
 * Gives this avatar a timed super power handled by the shared CuicuiPower object, plus two co-op
 * achievements: one for the count Use returns and one for the number of flowers claimed since the
 * player appeared.
 */
using UnityEngine;

public class Cuicui : Avatar
{
    [Space]
    public float superPowerDuration;
    public int nbDeathForAch;
    public int nbFlowerForAch;

    private int _nbFlowerClaimedForAch;

    protected override void OnStart()
    {
        // The flower count resets only when the player is appearing, so a restart for any other
        // reason keeps it.
        if(_player.isAppearing)
        {
            _nbFlowerClaimedForAch = 0;
        }

        base.OnStart();
    }

    protected override StateMachine.State UsingSuperPower(out SuperPowerAnimation animation)
    {
        animation = SuperPowerAnimation.VANILLE;

        // The returned count is compared with nbDeathForAch. A null state is returned, so the
        // avatar does not switch to a separate power state.
        int n = CuicuiPower.instance.Use(this, superPowerDuration);

        if (n >= nbDeathForAch && GameManager.instance.playMode == PlayMode.COOP)
        {
            Achievement.Unlock("ACH_SVANILLE");
        }

        return null;
    }

    protected override void OnFlowerClaimed()
    {
        _nbFlowerClaimedForAch++;

        // Equality rather than >= means the unlock call is made exactly once, at the claim that
        // reaches the target.
        if (_nbFlowerClaimedForAch == nbFlowerForAch && GameManager.instance.playMode == PlayMode.COOP)
        {
            Achievement.Unlock("ACH_WHITERABBIT");
        }
    }
}
