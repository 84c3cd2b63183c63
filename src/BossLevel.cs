/*
 * Boss fight whose phase machine runs inside IsOver. OnPostAppear spawns each boss whose gating
 * character (1 for anis, 2 for reglisse) is in play and who has lives left. OnPlaying then
 * requests the power animation, wilts every flower and powers the bosses. Once all flowers are
 * flowered again, the bosses lose power and become vulnerable for vulnerableTime. Killing every
 * spawned boss, or running out of time, costs each dead boss a life. If no lives remain, the fight
 * moves to victory and then the ending. Otherwise the bosses disappear, the "PoupouneSpawn" points
 * release a wave, and the level ends when that wave is gone, leading to the next level. Lives and
 * the starting death count are static, so they carry over to the next BossLevel instance until
 * Reset.
 */
using UnityEngine;

public class BossLevel : BaseLevel
{
    private enum Phase
    {
        SPAWNING,
        POWERED,
        VULNERABLE,
        DISAPPEAR,
        POUPOUNE,
        VICTORY
    }

    public BossParameters parameters;
    public Transform spawnAnis;
    public Transform spawnReglisse;
    public Boss anis;
    public Boss reglisse;

    public string spawnPrefab;

    private AudioSource _audioSource;

    private Phase _phase;
    private float _phaseEndTime;

    private bool _hasPraline;
    private bool _hasVanille;

    /// <summary>
    /// -1 means unset; Awake fills a counter from parameters.nbLife only while it is negative.
    /// </summary>
    private static int anisNbLife = -1;
    private static int reglisseNbLife = -1;
    /// <summary>
    /// Death count taken at the first PreKick after a Reset, and compared at victory for the
    /// no-death achievement.
    /// </summary>
    private static int startNbDeath = -1;

    private Pool _spawnPool;

    private EnemySpawn[] _spawns;

    private bool _spawnedAnis;
    private bool _spawnedReglisse;

    /// <summary>
    /// The _spawned flags record which bosses took part in this round, and the VULNERABLE phase
    /// uses them to decide who must die and who loses lives.
    /// </summary>
    private void SpawnBoss()
    {
        if (_hasPraline && anisNbLife > 0)
        {
            anis.gameObject.SetActive(true);
            anis.position = spawnAnis.position;
            _spawnedAnis = true;
        }

        if (_hasVanille && reglisseNbLife > 0)
        {
            reglisse.gameObject.SetActive(true);
            reglisse.position = spawnReglisse.position;
            _spawnedReglisse = true;
        }
    }

    private void ActivateBossPower()
    {
        // Picks the combined or the single animation from which bosses are active; with neither
        // active, no animation is requested, though the sound and the wilting still happen.
        if (anis.gameObject.activeInHierarchy && reglisse.gameObject.activeInHierarchy)
            SuperPowerAnimationManager.instance.Request(SuperPowerAnimation.ANIS_REGLISSE);
        else if (anis.gameObject.activeInHierarchy)
            SuperPowerAnimationManager.instance.Request(SuperPowerAnimation.ANIS);
        else if (reglisse.gameObject.activeInHierarchy)
            SuperPowerAnimationManager.instance.Request(SuperPowerAnimation.REGLISSE);
     
        _audioSource.PlayOneShot(parameters.powerSound);
        
        // Wilting every flower makes players re-flower them all before the bosses can become
        // vulnerable.
        for (int i = 0; i < _flowers.Length; i++)
            _flowers[i].Wilt();
        
        if (anis.gameObject.activeInHierarchy)
            anis.EnablePower();

        if (reglisse.gameObject.activeInHierarchy)
            reglisse.EnablePower();
    }

    private int CountEnemies()
    {
        int count = 0;
        
        // Live enemies are the pool objects in use plus the spawn points still about to spawn,
        // e.g. pool nb 10, 7 available and 1 pending give 4.
        count += _spawnPool.nb - _spawnPool.GetNbAvailable();

        for (int i = 0; i < _spawns.Length; i++)
        {
            if (_spawns[i].isAboutToSpawn)
                count++;
        }
         
        return count;
    }

    public static void Reset()
    {
        anisNbLife = -1;
        reglisseNbLife = -1;
        startNbDeath = -1;
    }

    protected override void Awake()
    {
        base.Awake();
        _audioSource = GetComponent<AudioSource>();
        // Starts in POWERED because OnPlaying powers the bosses as play begins.
        _phase = Phase.POWERED;

        if (anisNbLife < 0)
            anisNbLife = parameters.nbLife;

        if (reglisseNbLife < 0)
            reglisseNbLife = parameters.nbLife;

        _spawnedAnis = false;
        _spawnedReglisse = false;
    }

    public override void PreKick()
    {
        base.PreKick();
        
        GameManager.instance.deathAllowed = true;
        GameManager.instance.superPowerAllowed = true;
        
        Light2DRenderer.enable = false;

        // Recorded only once per Reset, so deaths from every attempt in between count against the
        // achievement.
        if (startNbDeath < 0)
            startNbDeath = GameManager.instance.nbDeath;
    }

    public override void Kick()
    {
        base.Kick();
        
        // The pool named by spawnPrefab is also set as the first pool of each spawn point, so
        // CountEnemies sees what those points produce; _spawns stays null when no tagged point
        // exists.
        _spawnPool = Pool.GetPool(spawnPrefab);

        // Find all spawns

        var spawnObjs = GameObject.FindGameObjectsWithTag("PoupouneSpawn");
        if (spawnObjs.Length > 0)
        {
            _spawns = new EnemySpawn[spawnObjs.Length];
            for (int i = 0; i < spawnObjs.Length; i++)
            {
                _spawns[i] = spawnObjs[i].GetComponent<EnemySpawn>();
                _spawns[i].pools[0] = _spawnPool;
            }
        }
    }

    protected override float OnPostAppear()
    {
        // Character 1 gates anis and character 2 gates reglisse in SpawnBoss.
        _hasPraline = GameManager.instance.GetPlayerUsingCharacter(1) != null;
        _hasVanille = GameManager.instance.GetPlayerUsingCharacter(2) != null;
        
        SpawnBoss();

        // A fixed 1 second separates the boss spawn from the power-up.
        return 1f;
    }

    protected override void OnPlaying()
    {
        // Power boss

        ActivateBossPower();
    }

    protected override bool IsOver()
    {
        if (_phase == Phase.POWERED)
        {
            // Waiting for flowers
            bool flowered = true;

            for (int i = 0; i < flowers.Length; i++)
            {
                if (!flowers[i].isFlowered)
                {
                    flowered = false;
                    break;
                }
            }

            // Flowers screwed!
            if (flowered)
            {
                if (anis.gameObject.activeInHierarchy)
                    anis.DisablePower(0f);
                
                if (reglisse.gameObject.activeInHierarchy)
                    reglisse.DisablePower(anis.gameObject.activeInHierarchy ? parameters.vulnerableSoundDelay : 0f);

                _phase = Phase.VULNERABLE;
                // The vulnerable window is counted from the moment the last flower was restored.
                _phaseEndTime = Time.fixedTime + parameters.vulnerableTime;
            }
        }
        else if (_phase == Phase.VULNERABLE)
        {
            // All boss dead?
            if ((!_spawnedAnis || anis.isDead) && (!_spawnedReglisse || reglisse.isDead))
            {
                // Forget all bosses
                if (_spawnedAnis && anis.isDead) anisNbLife--;
                // A boss that was never spawned counts as dead in the check above and never loses
                // a life.
                if (_spawnedReglisse && reglisse.isDead) reglisseNbLife--;

                // Are there still lives left
                if ((!_spawnedAnis || anisNbLife == 0) && (!_spawnedReglisse || reglisseNbLife == 0))
                {
                    // Start Victory
                    _phase = Phase.VICTORY;
                    // Two seconds pass before IsOver reports the win.
                    _phaseEndTime = Time.fixedTime + 2f;
                }
                else
                {
                    // Start Disappear
                    _phase = Phase.DISAPPEAR;
                }
            }
            // Time's up
            else if (Time.fixedTime >= _phaseEndTime)
            {
                // Forget a boss
                if (_spawnedAnis && anis.isDead) anisNbLife--;
                // On timeout only bosses already dead lose a life; survivors disappear below
                // without losing one.
                if (_spawnedReglisse && reglisse.isDead) reglisseNbLife--;

                // Disappear
                if (anis.gameObject.activeInHierarchy && !anis.isDead)
                    anis.Disappear();

                if (reglisse.gameObject.activeInHierarchy && !reglisse.isDead)
                    reglisse.Disappear();

                // Start Disappear
                _phase = Phase.DISAPPEAR;
            }
        }
        else if (_phase == Phase.DISAPPEAR)
        {
            // Wait a hot second
            if (!anis.gameObject.activeInHierarchy && !reglisse.gameObject.activeInHierarchy)
            {
                // Start Poupoune
                _phase = Phase.POUPOUNE;
                for (int i = 0; i < _spawns.Length; i++)
                    _spawns[i].Spawn();
            }
        }
        else if (_phase == Phase.POUPOUNE)
        {
            // All poupoune dead?
            if (CountEnemies() == 0)
                return true;
        }
        else if (_phase == Phase.SPAWNING)
        {
            // Wait for boss spawn
            if (Time.fixedTime >= _phaseEndTime)
            {
                // Loopbackkkk
                ActivateBossPower();
                // After the wait, the bosses are powered again and the flowers wilted, as at the
                // start of play.
                _phase = Phase.POWERED;
            }
        }
        else if (_phase == Phase.VICTORY)
        {
            // Wait for boss victory
            if (Time.fixedTime >= _phaseEndTime)
                return true;
        }

        return false;
    }

    protected override void OnVictoryFinished()
    {
        // Only the VICTORY phase ends the fight; any other end moves to the next level while the
        // static lives carry over.
        if (_phase == Phase.VICTORY)
        {
            // Défi
            if (GameManager.instance.nbDeath == startNbDeath)
                Achievement.Unlock("ACH_DEFI");
            
            MusicManager.instance.Stop(MenuSoundManager.instance.fadeTime);

            GameManager.instance.GoToEnding();
            
            // Clears the static counters so the next fight starts with full lives and a new death
            // baseline.
            Reset();
        }
        else
        {
            GameManager.instance.GoToNextLevel();
        }
    }
}
