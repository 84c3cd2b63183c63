/*
 * Base for versus modes. After the countdown, IsOver runs each fixed step and spawns power-ups at
 * "PowerUpSpawn" points and enemies at "EnemySpawn" points on random timers. Both are capped by
 * maxPowerUp and maxEnemy, counted from their pools. It never reports the level as over itself, so
 * subclasses add the ending and call the base for spawning. When dark, Update fades the light
 * overlay over the countdown. Victory unlocks "ACH_VERSUS", fades the music and goes to the versus
 * results.
 */
using UnityEngine;

public abstract class VersusLevel : BaseLevel
{
    public float countDownTime;

    [Space]
    public float powerUpSpawnMinTime;
    public float powerUpSpawnMaxTime;
    public int maxPowerUp;

    [Space]
    public float enemySpawnMinTime;
    public float enemySpawnMaxTime;
    public int maxEnemy;

    private GameObject[] _powerUpSpawns;
    /// <summary>
    /// Parallel to _powerUpSpawns: slot i holds the power-up placed at spawn point i, or null when
    /// that point is free.
    /// </summary>
    private GameObject[] _spawnedPowerUps;
    private EnemySpawn[] _enemySpawns;
    private Pool _powerUpPool;
    private Pool[] _enemyPools;
    
    /// <summary>
    /// -1 means no spawn is scheduled; otherwise the value is the fixed time at which to spawn.
    /// </summary>
    private float _powerUpSpawnTime;
    private float _enemySpawnTime;

    private float _appearTime;

    private void SpawnPowerUp()
    {
        if (_spawnedPowerUps == null)
            return;

        // Clean spawned power up

        for (int i = 0; i < _spawnedPowerUps.Length; i++)
        {
            // Deactivated power-ups free their slot so the point can be reused.
            if (_spawnedPowerUps[i] != null && !_spawnedPowerUps[i].activeInHierarchy)
                _spawnedPowerUps[i] = null;
        }

        // How many are invoked

        var invokedCount = _powerUpPool.nb - _powerUpPool.GetNbAvailable();

        // Invoke next power up in X seconds

        if (_powerUpSpawnTime < 0 && _powerUpSpawns.Length > 0 && maxPowerUp > 0 && invokedCount < maxPowerUp)
            _powerUpSpawnTime = Time.fixedTime + Rand.Float(powerUpSpawnMinTime, powerUpSpawnMaxTime);

        // Boom!

        if (_powerUpSpawnTime >= 0 && Time.fixedTime >= _powerUpSpawnTime)
        {
            // Starts at a random point and walks forward with wrap-around to the first free slot;
            // the loop runs once per slot, so it gives up when all are taken.
            int index = Rand.Int(0, _powerUpSpawns.Length - 1);
            bool found = false;
            for (int j = 0; j < _spawnedPowerUps.Length; j++)
            {
                if (_spawnedPowerUps[index] == null)
                {
                    found = true;
                    break;
                }

                index = (index + 1) % _powerUpSpawns.Length;
            }

            if (found)
            {
                _spawnedPowerUps[index] = _powerUpPool.Get();
                // If Get yields null, the slot stays empty and only the timer is reset.
                if (_spawnedPowerUps[index] != null)
                {
                    _spawnedPowerUps[index].SetActive(true);
                    _spawnedPowerUps[index].transform.position = _powerUpSpawns[index].transform.position;
                }
            }

            // The timer is cleared even when nothing was placed, so the next call schedules a
            // fresh delay.
            _powerUpSpawnTime = -1;
        }
    }

    private int CountSpawnedEnemies()
    {
        var nbAlive = 0;

        for (int i = 0; i < _enemyPools.Length; i++)
            nbAlive += _enemyPools[i].nb - _enemyPools[i].GetNbAvailable();

        for (int i = 0; i < _enemySpawns.Length; i++)
        {
            if (_enemySpawns[i].isAboutToSpawn)
                nbAlive++;
        }

        return nbAlive;
    }

    private void SpawnEnemy()
    {
        if (_enemyPools == null || _enemyPools.Length == 0 || _enemySpawns == null)
            return;

        var nbAlive = CountSpawnedEnemies();
        
        if (_enemySpawnTime < 0 && maxEnemy > 0 && nbAlive < maxEnemy)
            _enemySpawnTime = Time.fixedTime + Rand.Float(enemySpawnMinTime, enemySpawnMaxTime);

        if (_enemySpawnTime >= 0 && Time.fixedTime >= _enemySpawnTime)
        {
            // Tries each spawn point once, starting at a random one, until a Spawn() call accepts.
            int index = Rand.Int(0, _enemySpawns.Length - 1);

            for (int i = 0; i < _enemySpawns.Length; i++)
            {
                if (_enemySpawns[index] != null && _enemySpawns[index].Spawn())
                    break;

                index = (index + 1) % _enemySpawns.Length;
            }

            // Cleared whether or not a spawn succeeded, so a full round of refusals only costs one
            // delay.
            _enemySpawnTime = -1;
        }
    }
    
    public override void PreKick()
    {
        base.PreKick();
        GameManager.instance.deathAllowed = true;
    }

    protected override void OnSetup()
    {
        base.OnSetup();
        
        _powerUpPool = Pool.GetPool("PowerUp");
        // Enemy pools are the Pool components under this level's hierarchy.
        _enemyPools = GetComponentsInChildren<Pool>();
    }

    protected override void OnStart()
    {
        base.OnStart();

        // Find all spawn

        _powerUpSpawns = GameObject.FindGameObjectsWithTag("PowerUpSpawn");
        // With no power-up points, a null array makes SpawnPowerUp return at once.
        if (_powerUpSpawns.Length > 0)
            _spawnedPowerUps = new GameObject[_powerUpSpawns.Length];
        else
            _spawnedPowerUps = null;

        var enemySpawnObjs = GameObject.FindGameObjectsWithTag("EnemySpawn");
        if (enemySpawnObjs.Length > 0)
        {
            // With no tagged enemy points, _enemySpawns stays null and SpawnEnemy returns at once.
            _enemySpawns = new EnemySpawn[enemySpawnObjs.Length];
            for (int i = 0; i < enemySpawnObjs.Length; i++)
                _enemySpawns[i] = enemySpawnObjs[i].GetComponent<EnemySpawn>();
        }
       
        // Wait for players

        Light2DRenderer.enable = dark;
        Light2DRenderer.alpha = darkStart;

        // -1 holds off the fade in Update until OnPostAppear records the start time.
        _appearTime = -1;
    }

    protected void Update()
    {
        if (dark && _appearTime >= 0f && Light2DRenderer.alpha < darkEnd)
        {
            // Uses Time.time because this runs in Update; e.g. darkStart 0, darkEnd 1 and
            // countDownTime 3 give alpha 0.5 at 1.5 s, and the fade stops once alpha reaches
            // darkEnd.
            var ratio = (Time.time - _appearTime) / countDownTime;
            Light2DRenderer.alpha = Mathf.Lerp(darkStart, darkEnd, ratio);
        }
    }

    protected override float OnPostAppear()
    {
        if (dark)
            _appearTime = Time.time;

        HudCountDown.instance.Count();
        // The countdown length is also the post-appear delay, so play starts as the countdown
        // ends.
        return countDownTime;
    }

    protected override void OnPlaying()
    {
        // Prepare spawns
        _powerUpSpawnTime = -1;
        // Both timers start unscheduled, so the first IsOver call draws the first random delays.
        _enemySpawnTime = -1;
    }

    protected override bool IsOver()
    {
        SpawnPowerUp();
        SpawnEnemy();

        // Spawning is the only work done here; the level ends only through a subclass.
        return false;
    }

    protected override void OnVictoryFinished()
    {
        Achievement.Unlock("ACH_VERSUS");
        MusicManager.instance.Stop(MenuSoundManager.instance.fadeTime);

        GameManager.instance.GoToVersusEnd();
    }
}
