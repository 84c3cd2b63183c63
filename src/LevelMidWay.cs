/*
 * Level that unlocks "ACH_5050" on victory, before the usual next-level handling.
 */
using UnityEngine;

public class LevelMidWay : Level
{
    protected override void OnVictoryFinished()
    {
        Achievement.Unlock("ACH_5050");

        base.OnVictoryFinished();
    }
}
