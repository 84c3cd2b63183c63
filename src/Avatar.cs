/*
 * Drives one player's on-screen character: it turns controller input into movement, ladder
 * building and climbing, melee attacks, power-ups and super powers, and reacts to hits, flowers
 * and level end. Update latches button presses and handles super-power activation and mercy
 * blinking. FixedUpdate counts timers down and clears the latched presses after the base step.
 * Behaviour is split into nested state objects, built once in Awake, that read the latched flags
 * in Step and return the next state. The Player object holds the persistent data (id, controller,
 * power-up, super-power flowers), and the avatar forwards to it.
 */
using System.Collections;
using UnityEngine;

public abstract class Avatar : Character, IAvatar, IPowerUpUser, IHurtable, IStepListener, IKillable, ICuicuiPowerVictim
{

    #region Parameters
    /// <summary>
    /// Angles in degrees; ComputeMoveThresholds turns both of them into cosine and sine cut-offs
    /// once, in Awake, so later edits to these fields have no effect until the thresholds are
    /// computed again.
    /// </summary>
    [Range(0.0f, 90.0f)]
    public float stickXAngleTolerance;
    [Range(0.0f, 90.0f)]
    public float stickYAngleTolerance;

    [Space]
    public float normalGroundVelocity;
    public float normalGroundAcceleration;
    public float normalGroundDeceleration;

    [Space]
    public float normalAirVelocity;
    public float normalAirAcceleration;
    public float normalAirDeceleration;

    [Space]
    public float mudGroundVelocity;
    public float mudGroundAcceleration;
    public float mudGroundDeceleration;

    [Space]
    public float iceGroundVelocity;
    public float iceGroundAcceleration;
    public float iceGroundDeceleration;

    [Space]
    public float gravity;
    public float maxFallVelocity;

    [Space]
    public float ladderVelocity;

    /// <summary>
    /// Seconds of invulnerability set by Respawn; blinkPeriod is how many seconds pass between each
    /// toggle of the sprite's visibility during that time.
    /// </summary>
    [Space]
    public float mercyTime;
    public float blinkPeriod;

    /// <summary>
    /// attackHeight raises the strike and power-up spawn point above position; attackTime is how
    /// long the strike is repeated, and attackRecoveryTime is the whole stay in the attack state,
    /// both timed from its start.
    /// </summary>
    [Space]
    public float attackRange;
    public float attackHeight;
    public float attackWidth;
    public float attackTime;
    public float attackRecoveryTime;

    [Space]
    public float powerUpRollTime;

    [Space]
    public float stunTime;
    public float deathDuration;

    /// <summary>
    /// Flower counts and loss amounts per play mode. DeathState picks one loss value by mode; the
    /// counts are not read by the code shown here.
    /// </summary>
    [Space]
    public int nbFlowerForPowerCoop;
    public int nbFlowerForPowerTuto;
    public int nbFlowerForPowerTimeMatch;
    public int nbFlowerForPowerDeathMatch;
    public float flowerLossCoop;
    public float flowerLossTimeMatch;
    public float flowerLossDeathMatch;

    /// <summary>
    /// Vertical limits for ladder building: the avatar may build upward only while its y is below
    /// ladderCreateMax, and downward only while its y is above ladderCreateMin.
    /// </summary>
    public const float ladderCreateMin = -7.0f;
    public const float ladderCreateMax = 7.0f;

    /// <summary>
    /// Called from Update when the super-power button fires. A null return keeps the current state;
    /// the animation is always passed on to SuperPowerAnimationManager.
    /// </summary>
    protected abstract StateMachine.State UsingSuperPower(out SuperPowerAnimation animation);
    #endregion

    #region Public Interface
    public int id { get { return _player.id;  } }
    public int controller { get { return _player.controller; } }
    public int character { get { return _player.character; } }
    /// <summary>
    /// Setting a new player clears any pending movement, but only while the object is active in the
    /// hierarchy.
    /// </summary>
    public Player player
    {
        get { return _player; }
        set
        {
            _player = value;
            if(gameObject.activeInHierarchy)
                ClearMove();
        }
    }

    public bool ladderButtonPressed { get { return _ladderButtonPressed; } }
    public bool attackButtonPressed { get { return _attackButtonPressed; } }
    public bool powerUpButtonPressed { get { return _powerUpButtonPressed; } }

    public bool isUsingSuperPower { get { return _player.isUsingSuperPower; } }
    #endregion

    #region States
    protected StateMachine.State Appearing() { return _appearState; }
    protected StateMachine.State Moving() { return _moveState; }
    /// <summary>
    /// Stores the ladder on the shared state object; LadderState.OnEnter grabs it and then clears
    /// the field.
    /// </summary>
    protected StateMachine.State LadderClimbing(Collider2D theLadder)
    {
        _ladderState.ladder = theLadder;
        return _ladderState;
    }
    /// <summary>
    /// When a ladder is passed, the attack keeps the avatar on that ladder and goes back to
    /// climbing it afterwards; with null the attack is a ground attack that ends in Moving.
    /// </summary>
    protected StateMachine.State Attacking(Collider2D ladder = null)
    {
        _attackState.ladder = ladder;
        return _attackState;
    }
    protected Vector2 GetAttackPosition()
    {
        return position + new Vector2(0.0f, attackHeight);
    }
    #endregion

    #region PowerUp
    /// <summary>
    /// A held power-up can't be used while the roll timer from GivePowerUp is still running;
    /// FixedUpdate counts that timer down to zero.
    /// </summary>
    public bool canUsePowerUp { get { return _player.powerUp != PowerUpType.NONE && _powerUpRollRemainingTime <= 0.0f; } }
    
    public bool canGetPowerUp { get { return _player.powerUp == PowerUpType.NONE; } }

    /// <summary>
    /// The same duration goes to the player and to the local roll timer, so canUsePowerUp stays
    /// false until the roll time has elapsed.
    /// </summary>
    public void GivePowerUp(PowerUpType type)
    {
        _player.GivePowerUp(type, powerUpRollTime);
        _powerUpRollRemainingTime = powerUpRollTime;
    }

    /// <summary>
    /// Spawns the pooled object for the held power-up at the attack position and then consumes it.
    /// NONE and any unlisted type return before ConsumePowerUp, so nothing is spent.
    /// </summary>
    public void UsePowerUp()
    {
        switch(_player.powerUp)
        {
            case PowerUpType.NONE:
            {
                return;
            }

            case PowerUpType.MISSILE:
            {
                GameObject missile = _missilePool.Get();
                IgnoreCollision ignore = missile.GetComponent<IgnoreCollision>();
                ignore.ignored = _attackable;
                missile.transform.position = GetAttackPosition();
                // The identity quaternion keeps the missile facing right; (0,1,0,0) is a 180
                // degree turn about Y, which makes it face left when direction is false.
                missile.transform.rotation = (direction ? new Quaternion(0, 0.0f, 0.0f, 1.0f) : new Quaternion(0, 1.0f, 0.0f, 0.0f));
                missile.SetActive(true);
                break;
            }

            case PowerUpType.MINE:
            {
                // When 4 or fewer mines are left in the pool, the oldest one is defused first,
                // which keeps a reserve of free pool entries.
                if (_minePool.GetNbAvailable() <= 4)
                {
                    GameObject obj = _minePool.GetOldest();
                    Mine mine = obj.GetComponent<Mine>();
                    mine.Defuse();
                }

                GameObject ggo = _minePool.Get();
                ggo.transform.position = GetAttackPosition();
                ggo.SetActive(true);
                break;
            }

            case PowerUpType.BOMB:
            {
                GameObject bomb = _bombPool.Get();
                bomb.transform.position = GetAttackPosition();
                bomb.SetActive(true);
                break;
            }

            default:
            {
                return;
            }
        }

        _player.ConsumePowerUp();
    }
    #endregion

    #region Stepping
    /// <summary>
    /// A flower counts only while the avatar is alive and playing, and only if Claim succeeds for
    /// this character. OnFlowerClaimed runs for every successful claim, even when super powers are
    /// off or already in use.
    /// </summary>
    public virtual void OnStepEnter(GameObject stepped)
    {
        if (stepped.CompareTag("Flower") && !isDead && _isPlaying)
        {
            IFlower flower = stepped.GetComponent<IFlower>();
            if (flower != null && flower.Claim(_player.character))
            {
                if (!isUsingSuperPower && GameManager.instance.superPowerAllowed)
                {
                    // Readiness is captured before the flower is added, so the ready sound plays
                    // only on the step that makes the super power usable, not on each flower after
                    // that.
                    bool canUse = _player.canUseSuperPower;
                    _player.GiveFlowerForSuperPower();
                    
                    if (_superPowerReady != null && !canUse && _player.canUseSuperPower)
                    {
                        _superPowerReady.Play();
                    }
                }

                OnFlowerClaimed();
            }
        }
    }

    public virtual void OnStepStay(GameObject gameObject) { }
    public virtual void OnStepExit(GameObject gameObject) { }

    protected virtual void OnFlowerClaimed() { }
    #endregion

    #region Death
    [Space]
    public float superPowerWarningRatio = 0.0f;

    protected StateMachine.State Stunned() { return _stunState; }
    protected StateMachine.State Dying() { return _deathState; }
    #endregion

    #region IHurtable Implementation


    /// <summary>
    /// Checks run in this order: mercy or not playing, dead, using a super power; any of these
    /// returns NOT_TARGETABLE. Next, a current state that implements IHurtable decides. Otherwise
    /// enemy and power-up hits kill and MAID or KUKU_POWER stuns. AttackType.PLAYER, which this
    /// avatar's own strikes use, falls to the default case.
    /// </summary>
    public virtual AttackResult OnHurt(AttackType type, GameObject attacker)
    {
        if (_mercyRemainingTime > 0.0f || !_isPlaying)
            return AttackResult.NOT_TARGETABLE;

        if (isDead)
            return AttackResult.NOT_TARGETABLE;

        if (isUsingSuperPower)
            return AttackResult.NOT_TARGETABLE;

        IHurtable hurtable = currentState as IHurtable;

        if (hurtable != null)
        {
            return hurtable.OnHurt(type, attacker);
        }
        else
        {
            switch (type)
            {
                case AttackType.ENEMY:
                case AttackType.BOOSTED_ENEMY:
                case AttackType.ENEMY_MISSILE:
                case AttackType.ENEMY_TONGUE:
                case AttackType.BONUS_ENEMY:
                {
                    OnKill();
                    return AttackResult.KILLED;
                }

                case AttackType.SNOWFLAKE:
                case AttackType.POWER_UP_MISSILE:
                case AttackType.POWER_UP_MINE:
                case AttackType.POWER_UP_BOMB:
                case AttackType.JACK_POWER:
                case AttackType.TWINS_POWER:
                {
                    OnKill();
                    return AttackResult.KILLED;
                }

                case AttackType.MAID:
                case AttackType.KUKU_POWER:
                {
                    // Enter the stun state; ClearMove and the stun timer are set in
                    // StunState.OnEnter.
                    currentState = null;
                    currentState = Stunned();
                    return AttackResult.STUNNED;
                }

                // Any type not listed above, AttackType.PLAYER included, leaves the avatar
                // unharmed.
                default:
                {
                    return AttackResult.NOT_TARGETABLE;
                }
            }
        }
    }

    public void OnKill()
    {
        currentState = Dying();
    }

    /// <summary>
    /// The warning flag latches, so the animator bool is set only once per use. StopUsingSuperPower
    /// and OnStart reset it.
    /// </summary>
    public void SetRemainingSuperPower(float remaining)
    {
        _player.SetRemainingSuperPower(remaining);
        if(remaining < superPowerWarningRatio && !_superPowerWarning)
        {
            SetAnimatorBool("SuperPowerWarning", true);
            _superPowerWarning = true;
        }
    }
    
    /// <summary>
    /// Does nothing unless a super power is active. Animator bools are written only while the
    /// object is active in the hierarchy, but the flag and the player's state are always reset.
    /// </summary>
    public void StopUsingSuperPower()
    {
        if (isUsingSuperPower)
        {
            if (gameObject.activeInHierarchy)
            {
                SetAnimatorBool("SuperPower", false);
                SetAnimatorBool("SuperPowerWarning", false);
            }

            _superPowerWarning = false;
            _player.StopUsingSuperPower();
        }
    }
    #endregion


    #region Winning
    protected virtual StateMachine.State Winning()
    {
        if (!isOnGround)
        {
            return _wonFallState;
        }
        return _wonState;
    }
    #endregion

    #region Monobehaviour
    /// <summary>
    /// Builds every state object once and reuses it on each activation, caches child components by
    /// path and pools by name, and then leaves the avatar inactive so that spawning can activate it
    /// later.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        _appearState = new AppearState(this);
        _moveState = new MoveState(this);
        _ladderState = new LadderState(this);
        _attackState = new AttackState(this);
        _stunState = new StunState(this);
        _deathState = new DeathState(this);
        _wonFallState = new WonFallState(this);
        _wonState = new WonState(this);

        // ComputeMoveThresholds reads the inspector angles here, so CheckStickMove depends on
        // Awake having run.
        ClearInputEvents();
        ComputeMoveThresholds();

        _renderer = GetChildComponent<SpriteRenderer>("Pivot/Sprite");
        _attackable = GetChild("Body");
        _deathSound = GetChildComponent<Sound>("DeathSound");
        _attackSound = GetChildComponent<Sound>("AttackSound");
        _ladderSound = GetChildComponent<Sound>("LadderSound");
        _fallSound = GetChildComponent<Sound>("FallSound");
        _superPowerReady = GetChildComponent<Sound>("PowerReadySound");
        _superPowerUse = GetChildComponent<Sound>("PowerUseSound");

        _ladderPool = Pool.GetPool("PlayerLadder");
        _missilePool = Pool.GetPool("Missile");
        _minePool = Pool.GetPool("Mine");
        _bombPool = Pool.GetPool("Bomb");

        _mercyRemainingTime = 0.0f;
        _blinkRemainingTime = 0.0f;

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs on each (re)start. A player flagged as appearing goes through AppearState and has its
    /// attack record reset; others go straight to Moving. The Cuicui look is then synced with the
    /// current CuicuiPower.
    /// </summary>
    protected override void OnStart()
    {
        base.OnStart();
        ClearInputEvents();

        if (_player.isAppearing)
        {
            _usedAttack = false;
            currentState = Appearing();
            _player.ClearAppearing();
        }
        else
        {
            currentState = Moving();
        }
        returnState = Moving();
        // A negative CuicuiPower id or this avatar's own id leaves the avatar unaffected; any
        // other id gives it the Cuicui animation, and MoveState reverses its horizontal input.
        if (CuicuiPower.instance.id < 0 || CuicuiPower.instance.id == id)
        {
            SetAnimatorBool("Cuicui", false);
            _isCuiCui = false;
        }
        else
        {
            SetAnimatorBool("Cuicui", true);
            _isCuiCui = true;
        }

        _superPowerWarning = false;

        _fallSoundReload = 0.0f;
    }
    
    /// <summary>
    /// Ends any super power when the avatar is disabled, for example by Respawn; the null check
    /// covers disabling before a player has been assigned, such as the SetActive(false) in Awake.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

		if (_player != null)
        {
            StopUsingSuperPower();
        }
    }

    /// <summary>
    /// Stops play and mercy, and sends a living avatar to a winning state: WonFallState if
    /// airborne, WonState if grounded. In coop, a level finished without entering AttackState since
    /// the last appearance unlocks an achievement.
    /// </summary>
    public override void OnLevelWon()
    {
        _isPlaying = false;

        _mercyRemainingTime = 0.0f;
        _blinkRemainingTime = 0.0f;

        if (!isDead)
        {
            currentState = Winning();
        }

        if (!_usedAttack && GameManager.instance.playMode == PlayMode.COOP)
        {
            Achievement.Unlock("ACH_PEACE");
        }
    }

    public override void OnLevelDisapear()
    {
        base.OnLevelDisapear();
        _createdLadder = null;
    }
    #endregion

    #region ICuicuiPowerVictim Implementation
    /// <summary>
    /// Switches on the Cuicui look for every avatar but the caster; the result is always false.
    /// </summary>
    public bool OnCuicuiPowerActivate()
    {
        if (CuicuiPower.instance.id != id)
        {
            SetAnimatorBool("Cuicui", true);
            _isCuiCui = true;

            if (GameManager.instance.playMode == PlayMode.COOP)
                Achievement.Unlock("ACH_VANILLESPELL");
        }

        return false;
    }
    #endregion
    #region Private

    private void ClearInputEvents()
    {
        _ladderButtonPressed = false;
        _attackButtonPressed = false;
        _powerUpButtonPressed = false;
    }

    /// <summary>
    /// Each fixed step, the mercy and power-up roll timers are counted down and clamped at zero
    /// before the base step runs.
    /// </summary>
    protected override void FixedUpdate()
    {
        // mercy
        if (_mercyRemainingTime > 0.0f)
        {
            _mercyRemainingTime -= Time.fixedDeltaTime;

            if (_mercyRemainingTime <= 0.0f)
            {
                _mercyRemainingTime = 0.0f;
            }
        }

        _powerUpRollRemainingTime = Mathf.Max(0.0f, _powerUpRollRemainingTime - Time.fixedDeltaTime);
                
        // update character,
        base.FixedUpdate();

        // Presses latched by Update with |= stay set until this clear, so a press seen in any
        // rendered frame lasts until the next fixed step and is not used twice.
        ClearInputEvents();

        // The fall sound plays when the avatar leaves the ground other than onto a ladder, at most
        // once every 0.5 seconds because of the reload timer.
        _fallSoundReload = Mathf.Max(_fallSoundReload - Time.fixedDeltaTime, 0.0f);
        if(wasOnGround && !isOnGround && !isOnLadder && _fallSound != null && Mathf.Approximately(_fallSoundReload, 0.0f))
        {
            _fallSound.Play();
            _fallSoundReload = 0.5f;
        }

        // Drops the Cuicui look once play stops, the avatar dies, or the power is gone or belongs
        // to this avatar.
        if (_isCuiCui)
        {
            if (!_isPlaying || isDead || CuicuiPower.instance.id < 0 || CuicuiPower.instance.id == id)
            {
                SetAnimatorBool("Cuicui", false);
                _isCuiCui = false;
            }
        }
    }

    /// <summary>
    /// Handles the edge-triggered super-power button, latches action buttons, and blinks the sprite
    /// during mercy. The super power needs a running game, permission, enough flowers, a living
    /// avatar that is playing, no active super power and no stun.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // use super power
        if (TimeManager.instance.running && InputManager.instance.ButtonWentDown(controller, GameButton.SUPERPOWER)
            && GameManager.instance.superPowerAllowed
            && _player.canUseSuperPower && _isPlaying && !isDead && !isUsingSuperPower 
            && currentState != _stunState)
        {
            SuperPowerAnimation anim;
            StateMachine.State newState = UsingSuperPower(out anim);
            SuperPowerAnimationManager.instance.Request(anim);
            _superPowerUse.Play();
            // UsingSuperPower may return null to keep the current state while the super power
            // still starts.
            if(newState != null)
                currentState = newState;

            SetAnimatorBool("SuperPower", true);
            _player.StartUsingSuperPower();
        }

        // While the game is not running, presses are thrown away rather than latched, so they
        // can't fire once play resumes.
        if (!TimeManager.instance.gameRunning)
        {
            ClearInputEvents();
        }
        else
        {
            _ladderButtonPressed |= InputManager.instance.ButtonWentDown(controller, GameButton.LADDER);
            _attackButtonPressed |= InputManager.instance.ButtonWentDown(controller, GameButton.ATTACK);
            _powerUpButtonPressed |= InputManager.instance.ButtonWentDown(controller, GameButton.POWERUP);
        }

        // During mercy the renderer is toggled every blinkPeriod seconds; once mercy ends it is
        // forced back on, so the sprite never stays hidden.
        if (_mercyRemainingTime > 0.0f)
        {
            _blinkRemainingTime -= Time.deltaTime;
            if (_blinkRemainingTime <= 0.0f)
            {
                _renderer.enabled = !_renderer.enabled;
                _blinkRemainingTime = blinkPeriod;
            }
        }
        else
        {
            _renderer.enabled = true;
        }
    }
    #endregion
    #region IStepListener Implementation
    GameObject IStepListener.gameObject { get { return this.gameObject; } }
    #endregion

    #region Private Data
    private SpriteRenderer _renderer;
    private GameObject _attackable;
    private bool _ladderButtonPressed;
    private bool _attackButtonPressed;
    private bool _powerUpButtonPressed;
    private Sound _deathSound;
    private Sound _attackSound;
    private Sound _ladderSound;
    private Sound _fallSound;
    private Sound _superPowerReady;
    private Sound _superPowerUse;

    private Pool _ladderPool;
    private Pool _missilePool;
    private Pool _minePool;
    private Pool _bombPool;

    protected Player _player;
    /// <summary>
    /// The one ladder this avatar has built. Building another disables it first, and
    /// OnLevelDisapear forgets it.
    /// </summary>
    private GameObject _createdLadder;
    /// <summary>
    /// Cut-offs on the normalised stick direction, set by ComputeMoveThresholds and compared in
    /// CheckStickMove.
    /// </summary>
    private float _moveXThreshold;
    private float _moveYThreshold;
    private float _mercyRemainingTime;
    private float _blinkRemainingTime;
    private float _powerUpRollRemainingTime;
    private float _fallSoundReload;
    /// <summary>
    /// Set true only by AppearState once the level is playing, and set false by OnLevelWon. It
    /// gates hits, flowers, super powers and Respawn.
    /// </summary>
    private bool _isPlaying;
    private bool _isCuiCui;

    private bool _superPowerWarning;

    /// <summary>
    /// Set in AttackState.OnEnter and reset only when an appearing avatar starts; OnLevelWon reads
    /// it for the coop achievement.
    /// </summary>
    private bool _usedAttack;

    // -----------------------------------------------------------------------

    private AppearState _appearState;
    private MoveState _moveState;
    private LadderState _ladderState;
    private AttackState _attackState;
    private StunState _stunState;
    private DeathState _deathState;
    private WonFallState _wonFallState;
    private WonState _wonState;
    #endregion
    #region Private Methods

    /// <summary>
    /// Example: with both tolerances at 30, the X threshold is cos 30 = 0.866 and the Y threshold
    /// is sin(90 - 30) = 0.866. A unit stick direction then counts as horizontal within 30 degrees
    /// of the X axis and as vertical within 30 degrees of the Y axis.
    /// </summary>
    private void ComputeMoveThresholds()
    {
        _moveXThreshold = Mathf.Cos(Mathf.Deg2Rad * Mathf.Max(0.0f, stickXAngleTolerance));
        _moveYThreshold = Mathf.Sin(Mathf.Deg2Rad * Mathf.Max(0.0f, 90.0f - stickYAngleTolerance));
    }

    /// <summary>
    /// Absolute values are used, so only the angle matters, not the sign. Example: stick (0.5,
    /// 0.866) normalises to itself; with 30 degree thresholds y = 0.866 passes and x = 0.5 fails,
    /// so the move is vertical only. A zero stick gives neither.
    /// </summary>
    private void CheckStickMove(float hMove, float vMove, out bool isHorizontal, out bool isVertical)
    {
        Vector2 dir = new Vector2(Mathf.Abs(hMove), Mathf.Abs(vMove));
        float mag = dir.magnitude;

        if (Mathf.Approximately(mag, 0.0f))
        {
            isVertical = false;
            isHorizontal = false;
        }
        else
        {
            dir = dir / mag;

            isHorizontal = dir.x >= _moveXThreshold;
            isVertical = dir.y >= _moveYThreshold;
        }
    }
    #endregion

    /// <summary>
    /// Ignored unless the avatar is playing. A mercy timer set here is not reset by OnStart, so it
    /// carries into the next activation of this object; the object is then deactivated and
    /// GameManager asked to spawn the player again.
    /// </summary>
    public void Respawn(bool mercy, bool death)
    {
        if (!_isPlaying)
        {
            return;
        }

        if (mercy)
        {
            _mercyRemainingTime = mercyTime;
        }

        gameObject.SetActive(false);
        GameManager.instance.SpawnPlayer(id, death, false);
    }

    #region Appearing
    /// <summary>
    /// Holds the "Appear" animation until a current level exists and is playing, then marks the
    /// avatar as playing and hands over to movement.
    /// </summary>
    private class AppearState : StateMachine.State
    {
        public AppearState(Avatar s) { self = s; }

        public override void OnEnter()
        {
            self._animatorNextState = "Appear";
        }

        public override StateMachine.State Step()
        {
            if (BaseLevel.current == null || !BaseLevel.current.playing)
            {
                return this;
            }

            self._isPlaying = true;

            return self.Moving();
        }

        private Avatar self;
    }
    #endregion

    #region Move
    private class MoveState : StateMachine.State
    {
        public MoveState(Avatar s) { self = s; }

        /// <summary>
        /// Probes ladders and ground at a candidate column without changing the avatar. Building is
        /// allowed only on solid ground off any ladder, and only if the target side (below for
        /// down, behind for up) has neither a ladder nor a block.
        /// </summary>
        private bool CanCreateLadder(float vMove, Vector2 position)
        {
            Collider2D ladderBelow;
            Collider2D ladderBehind;
            Collider2D ladderAbove;

            bool onLadder;
            bool onGround;
            bool touchingGround;

            bool blockedBelow;
            bool blockedBehind;


            self.DetectLadders(position, out ladderBehind, out ladderBelow, out ladderAbove, out onLadder, out blockedBelow, out blockedBehind);
            self.DetectGround(position, out touchingGround, out onGround);

            return onGround && !onLadder && ((vMove < 0.0f && ladderBelow == null && !blockedBelow) || (vMove > 0.0f && ladderBehind == null && !blockedBehind));
        }

        /// <summary>
        /// Keeps at most one built ladder per avatar. The previous ladder is deactivated, and any
        /// cached ladder reference pointing at it is cleared first so that climbing can't pick up
        /// the disabled collider.
        /// </summary>
        private void CreateLadder(float vMove, float ladderX, Vector2 position, Vector2 extents)
        {
            if (self._createdLadder != null)
            {
                if (self._ladderBehind != null && self._ladderBehind.gameObject == self._createdLadder)
                {
                    self._ladderBehind = null;
                }

                if (self._ladderBelow != null && self._ladderBelow.gameObject == self._createdLadder)
                {
                    self._ladderBelow = null;
                }

                self._createdLadder.SetActive(false);
                self._createdLadder = null;
            }

            self._createdLadder = self._ladderPool.Get();

            PlayerLadder ladder = self._createdLadder.GetComponent<PlayerLadder>();
            ladder.character = self._player.character;

            self._createdLadder.SetActive(true);
            Collider2D ladderCollider = self._createdLadder.GetComponent<Collider2D>();
            Vector2 ladderPosition = new Vector2(ladderX, position.y);
            // Going down, the ladder's top is placed at the avatar's feet so it hangs below. Going
            // up, the ladder's bottom is at the feet so it rises behind the avatar. This assumes
            // position is the body centre and extents its half-size.
            if (vMove < 0.0f)
            {
                ladderPosition.y -= extents.y + ladderCollider.bounds.extents.y;
                self._ladderBelow = ladderCollider;
            }
            else
            {
                ladderPosition.y -= extents.y - ladderCollider.bounds.extents.y;
                self._ladderBehind = ladderCollider;
            }

            // Rounds the height to whole units so built ladders line up on the level's grid.
            ladderPosition.y = Mathf.Round(ladderPosition.y);

            self._createdLadder.transform.position = ladderPosition;
            self._ladderSound.Play();
        }

        /// <summary>
        /// Reads the stick each fixed step and, in order, handles ladder building, doors,
        /// power-ups, attacks and ladder grabbing, then sets the physics parameters for the surface
        /// and the horizontal intent.
        /// </summary>
        public override StateMachine.State Step()
        {
            float hMove = InputManager.instance.GetAxisPosition(self.controller, GameAxis.LEFT_X);
            float vMove = InputManager.instance.GetAxisPosition(self.controller, GameAxis.LEFT_Y);

            bool canClimbHorizontally;
            bool canClimbVertically;
            self.CheckStickMove(hMove, vMove, out canClimbHorizontally, out canClimbVertically);

            // Flipped after CheckStickMove, which uses absolute values, so Cuicui reverses
            // direction without changing which moves pass the thresholds.
            if(CuicuiPower.instance.id >= 0 && CuicuiPower.instance.id != self.id)
            {
                hMove = -hMove;
            }

            // Building needs a latched ladder press, ground contact, a clearly vertical stick, and
            // a height inside the ladderCreate limits for the chosen direction.
            if (self._ladderButtonPressed && self.isOnGround && !Mathf.Approximately(vMove, 0.0f)
                && canClimbVertically && (vMove < 0.0f || self.transform.position.y < ladderCreateMax)
                                        && (vMove > 0.0f || self.transform.position.y > ladderCreateMin))
            {
                // Chooses the two nearest half-unit columns, closest first. Example: x = 3.2 gives
                // 3.5 and 2.5 (distances 0.3 and 0.7, no swap); x = 3.9 gives 3.5 and 4.5, which
                // swap because 4.5 is only 0.4 away.
                float x = self.position.x;
                float nearestX = Mathf.Floor(x) + 0.5f;
                float otherX = nearestX + (x > nearestX ? 1.0f : -1.0f);

                if (Mathf.Abs(otherX - x) < Mathf.Abs(nearestX - x))
                {
                    float tmp = nearestX;
                    nearestX = otherX;
                    otherX = tmp;
                }

                // No building when the closest column already lies within the bounds of the known
                // ladder in the stick's direction.
                bool onExistingLadder = (vMove > 0.0f && self._ladderBehind != null && nearestX >= self._ladderBehind.bounds.min.x && nearestX <= self._ladderBehind.bounds.max.x)
                    || (vMove < 0.0f && self._ladderBelow != null && nearestX >= self._ladderBelow.bounds.min.x && nearestX <= self._ladderBelow.bounds.max.x);

                if (!onExistingLadder)
                {
                    // Tries the closest column first and falls back to the other one if it is
                    // blocked.
                    if (CanCreateLadder(vMove, new Vector2(nearestX, self.position.y)))
                    {
                        CreateLadder(vMove, nearestX, self.position, self.extents);
                    }
                    else if (CanCreateLadder(vMove, new Vector2(otherX, self.position.y)))
                    {
                        CreateLadder(vMove, otherX, self.position, self.extents);
                    }
                }
            }

            // passage à une salle secondaire
            if (self._doorBehind != null && self._ladderButtonPressed && self.isOnGround && Mathf.Approximately(vMove, 0.0f))
            {
                // A door is taken only with the stick at rest, so the same button can build
                // ladders when the stick is pushed.
                self.TakeDoor(self._doorBehind);
            }

            // power up
            if (self._powerUpButtonPressed && self.canUsePowerUp)
            {
                self.UsePowerUp();
            }

            // attack
            if (self._attackButtonPressed && self.isOnGround)
            {
                // Only a grounded avatar attacks from here; in the air the press is cleared at the
                // end of the fixed step.
                return self.Attacking();
            }

            // ladder climbing
            if (canClimbVertically)
            {
                // Leaving for a ladder skips the physics setup below for this step.
                if (vMove > 0.0f && self._ladderBehind != null)
                {
                    return self.LadderClimbing(self._ladderBehind);
                }
                if (vMove < 0.0f && self._ladderBelow != null)
                {
                    return self.LadderClimbing(self._ladderBelow);
                }
            }

            // physics
            self.fallAcceleration = self.gravity;
            self.fallVelocityLimit = self.maxFallVelocity;
            self.airNominalVelocity = self.normalAirVelocity;
            self.airAcceleration = self.normalAirAcceleration;
            self.airDeceleration = self.normalAirDeceleration;

            // Ice has priority over mud when both flags are set.
            if (self.isOnIce)
            {
                self.groundNominalVelocity = self.iceGroundVelocity;
                self.groundAcceleration = self.iceGroundAcceleration;
                self.groundDeceleration = self.iceGroundDeceleration;
            }
            else if (self.isOnMud)
            {
                self.groundNominalVelocity = self.mudGroundVelocity;
                self.groundAcceleration = self.mudGroundAcceleration;
                self.groundDeceleration = self.mudGroundDeceleration;
            }
            else
            {
                self.groundNominalVelocity = self.normalGroundVelocity;
                self.groundAcceleration = self.normalGroundAcceleration;
                self.groundDeceleration = self.normalGroundDeceleration;
            }

            // horizontal move
            if (canClimbHorizontally && hMove > 0.0f)
            {
                // The horizontal move is always full-magnitude once the stick passes the angle
                // threshold; the analogue amount is ignored.
                self.direction = true;
                self.SetHorizontalMove(1.0f);
            }
            else if (canClimbHorizontally && hMove < 0.0f)
            {
                self.direction = false;
                self.SetHorizontalMove(1.0f);
            }
            else
            {
                self.SetHorizontalMove(0.0f);
            }

            return this;
        }

        private Avatar self;
    }
    #endregion
    #region Ladder
    /// <summary>
    /// Keeps the avatar on one ladder and moves it by hand with KinematicMove. Pushing up or down
    /// past an end can hand over to a connecting ladder within the same step; sideways past the
    /// edge, or off the bottom, goes back to Moving.
    /// </summary>
    private class LadderState : StateMachine.State
    {
        public LadderState(Avatar s) { self = s; }

        public override void OnEnter()
        {
            self.GrabbLadder(ladder);
            ladder = null;
        }

        public override StateMachine.State Step()
        {
            return StepImpl(self.ladderVelocity, true);
        }

        public override void OnExit()
        {
            self.ReleaseLadder();
        }

        /// <summary>
        /// The first flag allows at most one recursive handover to the next ladder per fixed step;
        /// the recursive call gets only the velocity left after the distance already covered.
        /// </summary>
        private StateMachine.State StepImpl(float verticalVelocity, bool first)
        {
            // power up
            if (self._powerUpButtonPressed && self._powerUpRollRemainingTime <= 0.0f)
            {
                // No check for a held power-up here; UsePowerUp returns without consuming anything
                // when the type is NONE.
                self.UsePowerUp();
            }

            if (self.ladder == null)
            {
                return self.Moving();
            }

            // attack
            if (self._attackButtonPressed)
            {
                return self.Attacking(self.ladder);
            }

            // passage à une salle secondaire
            if (self.doorBehind != null && self._ladderButtonPressed)
            {
                self.TakeDoor(self.doorBehind);
                return self.Moving();
            }


            // physics
            self.fallAcceleration = self.gravity;
            self.fallVelocityLimit = self.maxFallVelocity;
            self.airNominalVelocity = self.normalAirVelocity;
            self.airAcceleration = self.normalAirAcceleration;
            self.airDeceleration = self.normalAirDeceleration;
            self.groundNominalVelocity = self.normalGroundVelocity;
            self.groundAcceleration = self.normalGroundAcceleration;
            self.groundDeceleration = self.normalGroundDeceleration;

            // The top limit puts the body centre half a height plus 0.01 above the ladder's top.
            // hitMax is read before this step's move, so a handover at the top happens on the step
            // after the avatar reaches it.
            float maxCharacterY = self.ladder.bounds.max.y + self.extents.y + 0.01f;
            bool hitMax = Mathf.Approximately(self.position.y, maxCharacterY);

            // horizontal move
            float hMove = InputManager.instance.GetAxisPosition(self.controller, GameAxis.LEFT_X);
            float vMove = InputManager.instance.GetAxisPosition(self.controller, GameAxis.LEFT_Y);

            bool canClimbHorizontally;
            bool canClimbVertically;
            
            self.CheckStickMove(hMove, vMove, out canClimbHorizontally, out canClimbVertically);

            // Sideways motion needs a mostly horizontal stick that isn't also vertical; diagonals
            // that pass both thresholds climb instead.
            if (canClimbHorizontally && !canClimbVertically)
            {
                // The avatar lets go once its centre passes a ladder edge by its own half-width in
                // the direction of the push.
                float minCharacterX = self.ladder.bounds.min.x - self.extents.x;
                float maxCharacterX = self.ladder.bounds.max.x + self.extents.x;

                if (hMove > 0.0f)
                {
                    self.direction = true;
                    self.SetHorizontalMove(1.0f);
                }
                else if (hMove < 0.0f)
                {
                    self.direction = false;
                    self.SetHorizontalMove(1.0f);
                }

                float velocity = self.ComputeHorizontalVelocity(self.groundNominalVelocity, self.groundAcceleration, self.groundDeceleration);

                // horizontal move (if any)
                float dX = velocity * Time.fixedDeltaTime;

                Vector2 newPos = self.position;
                newPos.x += dX;

                // Collisions may shorten the move, so the edge test below uses the result of
                // KinematicMove, not the requested position.
                newPos = self.KinematicMove(newPos, true);

                // deplacement horizontal sur un ladder
                if (hMove < 0.0f && newPos.x <= minCharacterX || hMove > 0.0f && newPos.x >= maxCharacterX)
                {
                    return self.Moving();
                }
            }
            else if (canClimbVertically)
            {
                // vertical move (if any)
                float verticalMove = Mathf.Sign(vMove) * verticalVelocity;
                // Speed is constant (the sign of the stick times verticalVelocity), and the target
                // is clamped between the ladder's end limits.
                Vector2 oldPos = self.position;
                Vector2 targetPos = oldPos;
                targetPos.y += verticalMove * Time.fixedDeltaTime;
                float minCharacterY = self.ladder.bounds.min.y + self.extents.y + 0.01f;
                targetPos.y = Mathf.Clamp(targetPos.y, minCharacterY, maxCharacterY);

                // compute detection
                if ((vMove > 0.0f && !Mathf.Approximately(self.position.y, maxCharacterY)) ||
                    (vMove < 0.0f && !Mathf.Approximately(self.position.y, minCharacterY)))
                {
                    // Collision and ladder or ground detection run only when not already at the
                    // limit in the pushed direction.
                    targetPos = self.KinematicMove(targetPos, false);
                    self.DetectLadders(targetPos);
                    self.DetectGround(targetPos); 
                }

                // check for next ladder
                if (vMove > 0.0f && hitMax)
                {
                    if (self.ladderBehind != null && first)
                    {
                        self.ReleaseLadder();
                        self.GrabbLadder(self.ladderBehind);
                        // Example: ladderVelocity 4, fixedDeltaTime 0.02, and 0.05 already climbed
                        // gives 4 - 0.05 / 0.02 = 1.5 units per second for the rest of the step on
                        // the new ladder.
                        return StepImpl(verticalVelocity - Mathf.Abs(targetPos.y - oldPos.y) / Time.fixedDeltaTime, false);
                    }
                    else if (self.isTouchingGround)
                    {
                        return self.Moving();
                    }
                }
                else if (vMove < 0.0f)
                {
                    // At the bottom, the avatar moves to a ladder below if there is one;
                    // otherwise, or on the recursive call, it returns to Moving.
                    if (Mathf.Approximately(self.position.y, minCharacterY))
                    {
                        if (self.ladderBelow != null && first)
                        {
                            self.ReleaseLadder();
                            self.GrabbLadder(self.ladderBelow);
                            return StepImpl(verticalVelocity - Mathf.Abs(targetPos.y - oldPos.y) / Time.fixedDeltaTime, false);
                        }
                        else
                        {
                            return self.Moving();
                        }
                    }
                }
            }

            return this;
        }

        private Avatar self;
        public Collider2D ladder;
    }
    #endregion
    #region Attack
    /// <summary>
    /// Coroutine state: each yield hands the state machine the next state, and yielding this stays
    /// put.
    /// </summary>
    private class AttackState : StateMachine.CoroutineState
    {
        public AttackState(Avatar s) { self = s; }

        public override void OnEnter()
        {
            base.OnEnter();

            if(ladder != null)
            {
                self.GrabbLadder(ladder);
                ladder = null;
                // Records that this state took hold of the ladder, so OnExit releases it only in
                // that case.
                _isOnLadder = true;
            }

            self._usedAttack = true;
        }

        public override IEnumerator Coroutine()
        {
            self._animatorNextState = "Attack";
            self.SetHorizontalMove(0.0f);
            self._attackSound.Play();

            // Both end times are measured from the start. Example: attackTime 0.2 and
            // attackRecoveryTime 0.5 give strikes for 0.2 s inside a 0.5 s stay.
            float attackEndTime = Time.fixedTime + self.attackTime;
            float endTime = Time.fixedTime + self.attackRecoveryTime;

            while (Time.fixedTime < endTime)
            {
                if (Time.fixedTime < attackEndTime)
                {
                    // The strike is repeated on each fixed step of the active window, in the
                    // facing direction, from the raised attack position.
                    Attack.StraightStrike(AttackType.PLAYER, self.gameObject, self.GetAttackPosition(), self.direction ? Vector2.right : Vector2.left, self.attackRange, self.attackWidth);
                }
                
                // An avatar that loses ground while not holding a ladder leaves the attack early
                // for Moving.
                if(!self.isOnGround && self.ladder == null)
                {
                    yield return self.Moving();
                }

                yield return this;
            }

            // After recovery the avatar goes back to the ladder it attacked from, or to Moving.
            if (self.ladder != null)
            {
                yield return self.LadderClimbing(self.ladder);
            }
            else
            {
                yield return self.Moving();
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            if(_isOnLadder)
            {
                self.ReleaseLadder();
                _isOnLadder = false;
            }
        }

        private Avatar self;
        public Collider2D ladder;
        private bool _isOnLadder;
    }
    #endregion

    #region Stun
    /// <summary>
    /// Clears movement, picks a grounded or airborne stun animation, and holds until stunTime has
    /// passed before returning to Moving.
    /// </summary>
    private class StunState : StateMachine.State
    {
        public StunState(Avatar s) { self = s; }

        public override void OnEnter()
        {
            self.ClearMove();

            if(self.isOnGround)
            {
                self._animatorNextState = "Stun";
            }
            else
            {
                self._animatorNextState = "StunFall";
            }
            self._animator.SetBool("Stun", true);

            _endTime = Time.fixedTime + self.stunTime;
        }

        public override StateMachine.State Step()
        {
            while(Time.fixedTime < _endTime)
            {
                return this; 
            }
            
            return self.Moving();
        }

        public override void OnExit()
        {
            self._animator.SetBool("Stun", false);
        }

        private Avatar self;
        public float _endTime;
    }
    #endregion

    #region Death
    /// <summary>
    /// Runs the death side effects once on entry, waits deathDuration, then returns null so that
    /// OnExit re-enables physics and respawns with mercy.
    /// </summary>
    private class DeathState : StateMachine.State
    {
        public DeathState(Avatar s) { self = s; }

        public override void OnEnter()
        {
            self.SetDead();
            // DeathTrait._listeners is a shared buffer; clearing it after use leaves it empty for
            // the next caller.
            self.GetComponentsInChildren<IDeathListener>(false, DeathTrait._listeners);
            for(int i = 0; i < DeathTrait._listeners.Count; ++i)
            {
                DeathTrait._listeners[i].OnDeath();
            }
            DeathTrait._listeners.Clear();

            self._deathSound.Play();
            self.ClearMove();
            // A kinematic body stops physics from moving the corpse; OnExit makes it dynamic
            // again.
            self._body.isKinematic = true;

            // Coop and time attack use their own loss values; every other mode uses the deathmatch
            // value.
            if (GameManager.instance.superPowerAllowed)
            {
                if (GameManager.instance.playMode == PlayMode.COOP)
                {
                    self.player.LoseFlowersForSuperPower(self.flowerLossCoop);
                }
                else if (GameManager.instance.playMode == PlayMode.TIME_ATTACK)
                {
                    self.player.LoseFlowersForSuperPower(self.flowerLossTimeMatch);
                }
                else // deathmatch
                {
                    self.player.LoseFlowersForSuperPower(self.flowerLossDeathMatch);
                }
            }

            foreach (IAvatarListener al in Listener.Iterate<IAvatarListener>()) al.OnAvatarDie(self.id);

            self._animatorNextState = "Death";
            _endTime = Time.fixedTime + self.deathDuration;
        }

        public override StateMachine.State Step()
        {
            while (Time.fixedTime < _endTime)
            {
                return this;
            }

            return null;
        }

        public override void OnExit()
        {
            self._body.isKinematic = false;

            if (GameManager.instance.playMode == PlayMode.COOP)
            {
                Achievement.Unlock("ACH_LOSTLIFE");
            }

            // Respawn returns at once if the avatar is no longer playing, for example after
            // OnLevelWon.
            self.Respawn(true, true);
        }

        private Avatar self;
        private float _endTime;
    }
    #endregion

    #region Won Fall
    /// <summary>
    /// Waits until a winning avatar that was airborne lands, then switches to WonState.
    /// </summary>
    private class WonFallState : StateMachine.State
    {
        public WonFallState(Avatar s) { self = s; }

        public override StateMachine.State Step()
        {
            if (self.isOnGround)
            {
                return self._wonState;
            }

            return this;
        }

        private Avatar self;
    }
    #endregion

    #region Won
    /// <summary>
    /// Final state: stops horizontal input, plays "Victory" and never leaves by its own Step.
    /// </summary>
    private class WonState : StateMachine.State
    {
        public WonState(Avatar s) { self = s; }

        public override void OnEnter()
        {
            self.SetHorizontalMove(0.0f);
            self._animatorNextState = "Victory";
        }

        public override StateMachine.State Step()
        {
            return this;
        }

        private Avatar self;
    }
    #endregion

}
