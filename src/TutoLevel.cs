/*
 * Tutorial level where dead players are resurrected, deaths are off and super power follows
 * allowSuperPower. It is won when every flower is flowered, and when isLast is set the music fades
 * over 1.5 s before moving to the next level. On destroy, if super power was allowed, each player
 * loses flowers for super power and consumes their power-up. The transition callbacks fade the
 * light overlay when dark is set.
 */
using UnityEngine;

public class TutoLevel : BaseLevel, ITransitionListener
{
    public bool allowSuperPower;
    public bool isLast;

    public override void PreKick()
    {
        base.PreKick();
        
        GameManager.instance.superPowerAllowed = allowSuperPower;
        GameManager.instance.deathAllowed = false;
        GameManager.instance.ResurectDeadPlayers();
    }

    protected override float OnPostAppear()
    {
        // No delay, so play starts on the step after the appear state ends.
        return 0f;
    }

    protected override void OnPlaying()
    {
        // Let players play
    }

    protected override bool IsOver()
    {
        // Check flowers

        bool victory = true;
        // With no flowers the tutorial is won on the first check.
        for (int i = 0; i < flowers.Length; i++)
        {
            if (!flowers[i].isFlowered)
            {
                victory = false;
                break;
            }
        }

        return victory;
    }

    protected override void OnVictoryFinished()
    {
        if (isLast)
            MusicManager.instance.Stop(1.5f);
        
        GameManager.instance.GoToNextLevel();
    }

    #region ITransitionHandler
    
    public void OnTransitionStart()
    {
        Light2DRenderer.enable = dark;
        if (dark)
            Light2DRenderer.alpha = darkStart;
    }

    public void OnTransitionUpdate(float ratio)
    {
        if (dark)
            Light2DRenderer.alpha = Mathf.Lerp(darkStart, darkEnd, ratio);
    }

    public void OnTransitionEnd()
    {
        if (dark)
            Light2DRenderer.alpha = darkEnd;
    }
    
    #endregion

    protected override void OnDestroy()
    {
        // Runs for every player in the game, whether or not they used the super power here.
        if (allowSuperPower)
        {
            var enumerator = GameManager.instance.GetPlayers();
            while (enumerator.MoveNext())
            {
                enumerator.Current.LoseFlowersForSuperPower(1f);
                enumerator.Current.ConsumePowerUp();
            }
        }
        
        base.OnDestroy();
    }
}
