/*
 * Bonus level with no deaths and no super power, where dead players are resurrected at PreKick.
 * The round ends either when every "Bonus"-tagged object is inactive, which unlocks an achievement
 * and fades the music over 1.5 s, or when `time` seconds have passed since play began, which stops
 * the music at once. Both outcomes go through the victory state and then to the next level. The
 * transition callbacks fade the light overlay from darkStart to darkEnd when dark is set.
 */
using UnityEngine;

public class BonusLevel : BaseLevel, ITransitionListener
{
    public float bonusAnimationTime;
    public float time;

    private GameObject[] _enemies;
    private float _endTime;

    public override void PreKick()
    {
        base.PreKick();
        
        GameManager.instance.superPowerAllowed = false;
        GameManager.instance.deathAllowed = false;
        GameManager.instance.ResurectDeadPlayers();
    }

    public override void Kick()
    {
        base.Kick();
        
        // Find all enemies

        _enemies = GameObject.FindGameObjectsWithTag("Bonus");
    }

    protected override float OnPostAppear()
    {
        // The HUD bonus animation plays here, and bonusAnimationTime delays play until it has run.
        HudCountDown.instance.Bonus();
        
        return bonusAnimationTime;
    }

    protected override void OnPlaying()
    {
        // The timer starts when play begins, so the appear and bonus-animation time is not
        // counted.
        _endTime = Time.fixedTime + time;
    }

    protected override bool IsOver()
    {
        // Victory

        bool victory = true;
        // Inactive objects count as cleared; an empty array means victory on the first check.
        for (int i = 0; i < _enemies.Length; i++)
        {
            if (_enemies[i].activeInHierarchy)
            {
                victory = false;
                break;
            }
        }

        if (victory)
        {
            Achievement.Unlock("ACH_PARFAIT");
            
            MusicManager.instance.Stop(1.5f);

            return true;
        }

        // Loss

        if (Time.fixedTime >= _endTime)
        {
            // A timeout also returns true, so the level still goes through the victory state and
            // on to the next level.
            MusicManager.instance.Stop(0f);
            
            return true;
        }

        return false;
    }

    protected override void OnVictoryFinished()
    {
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
        // Lerp clamps the ratio, e.g. darkStart 0, darkEnd 0.8 and ratio 0.5 give alpha 0.4.
        if (dark)
            Light2DRenderer.alpha = Mathf.Lerp(darkStart, darkEnd, ratio);
    }

    public void OnTransitionEnd()
    {
        if (dark)
            Light2DRenderer.alpha = darkEnd;
    }
    
    #endregion
}
