/*
 * Drives a bonus character that plays its appear animation, runs away from the closest player, and
 * ends either caught or dead on its own. AppearState holds the Appear animation until a level is
 * playing, then switches to returnState, which OnStart sets to the run-away move state. A hit from
 * one of the listed attack types sets _gotIt and kills it, while OnLevelWon kills it without
 * setting that flag. _gotIt is shared by OnHurt, DeathState and OnLevelWon, and it picks the death
 * animation, the death duration and whether one life is granted. OnKilled interrupts movement with
 * a timed taunt.
 */
using static StateMachine;
using UnityEngine;
using UnityEngine.Rendering;

public class BonusTrait : BaseMoveLadderTrait, IKillListener, IHurtable, ILevelListener
{
    [Space]
    public float winDeathTime;
    public float failDeathTime;
    public float tauntTime;

    public Sound deathSound;

    private AppearState _appearState;
    private RunAwayMoveState _moveState;
    private LadderUpState _ladderUpState;
    private LadderDownState _ladderDownState;
    private DeathFallState _deathFallState;
    private DeathState _deathState;
    private TauntState _tauntState;
    private TauntFallState _tauntFallState;

    /// <summary>
    /// Set when a qualifying attack catches this character. Each path that grants the life clears
    /// it right after, so a catch grants its life only once.
    /// </summary>
    private bool _gotIt;

    /// <summary>
    /// Starts a taunt unless the character is dead or CuicuiPower.instance.id is zero or more. An
    /// airborne character waits in TauntFallState until it lands. A call while already in
    /// TauntState is ignored, so the running taunt timer is not restarted.
    /// </summary>
    public void OnKilled()
    {
        if (character.isDead || CuicuiPower.instance.id >= 0)
            return;

        if (character.currentState != _tauntState)
        {
            character.ClearMove();
            if (!character.isOnGround)
            {
                // TauntFallState keeps its own character reference, which is set here before
                // entering and cleared when it exits.
                _tauntFallState.character = character;
                character.currentState = _tauntFallState;
            }
            else
                character.currentState = _tauntState;
        }
    }

    /// <summary>
    /// Shared kill path for OnHurt and OnLevelWon. It notifies death listeners, then switches to a
    /// death state, and it returns early if the character is already dead.
    /// </summary>
    private void OnKill()
    {
        if (character.isDead)
            return;
        
        // Fills the static DeathTrait._listeners list with matching components on this object and
        // its active children, and calls OnDeath on each one. Clearing the list afterwards leaves
        // it empty for the next use.
        GetComponentsInChildren(false, DeathTrait._listeners);
        for (int i = 0; i < DeathTrait._listeners.Count; ++i)
            DeathTrait._listeners[i].OnDeath();
        DeathTrait._listeners.Clear();

        character.ClearMove();
        // An airborne character goes through DeathFallState first, which switches to DeathState
        // once it touches ground.
        if (!character.isOnGround)
           character.currentState = _deathFallState;
        else
            character.currentState = _deathState;
    }
    
    /// <summary>
    /// Only the eight listed attack types catch the bonus. Each of them marks _gotIt before OnKill,
    /// so DeathState picks the win animation, winDeathTime and the life reward. Every other type,
    /// and any hit after death, gets NOT_TARGETABLE.
    /// </summary>
    public virtual AttackResult OnHurt(AttackType type, GameObject attacker)
    {
        if (character.isDead)
            return AttackResult.NOT_TARGETABLE;
        
        switch (type)
        {
            case AttackType.POWER_UP_MISSILE:
            case AttackType.POWER_UP_MINE:
            case AttackType.POWER_UP_BOMB:
            case AttackType.KUKU_POWER:
            case AttackType.JACK_POWER:
            case AttackType.TWINS_POWER:
            case AttackType.PLAYER:
            case AttackType.MAID:
                _gotIt = true;
                OnKill();
                return AttackResult.KILLED;
            
            default:
                return AttackResult.NOT_TARGETABLE;
        }
    }
    
    protected override void Awake()
    {
        base.Awake();
        
        _appearState = new AppearState(this);
        _moveState = new RunAwayMoveState(this);
        _ladderUpState = new LadderUpState(this);
        _ladderDownState = new LadderDownState(this);
        _deathFallState = new DeathFallState(this);
        _deathState = new DeathState(this);
        _tauntFallState = new TauntFallState(this);
        _tauntState = new TauntState(this);

        GetComponent<SortingGroup>().sortingOrder = SpriteOrder.GetOrder();
    }

    protected override void OnStart()
    {
        base.OnStart();

        // AppearState and TauntState both finish by returning returnState, so each of them ends in
        // the run-away state. _gotIt is reset so each start begins uncaught.
        character.returnState = _moveState;
        character.currentState = _appearState;

        _gotIt = false;
    }

    public override StateMachine.State Moving()
    {
        _moveState.canTurn = true;
        return _moveState;
    }

    public override StateMachine.State AscendingLadder(Collider2D ladder)
    {
        _ladderUpState.ladder = ladder;
        return _ladderUpState;
    }

    public override StateMachine.State DescendingLadder(Collider2D ladder)
    {
        _ladderDownState.ladder = ladder;
        return _ladderDownState;
    }

    /// <summary>
    /// Negates the direction toward the closest player, so the character leaves the ladder heading
    /// away from them. With no player, it keeps its current direction.
    /// </summary>
    public override bool GetLadderTopDirection()
    {
        var player = character.GetClosestPlayer();
        if (player == null)
            return character.direction;
        return !character.GetDirectionToward(player);
    }
    
    private class AppearState : StateMachine.State
    {
        private BonusTrait self;

        public AppearState(BonusTrait s)
        {
            self = s;
        }

        public override StateMachine.State Step()
        {
            // Stays in this state while there is no current level or the level is not playing. The
            // first step in a playing level hands over to returnState, and OnExit clears the
            // Appear flag.
            if (BaseLevel.current == null || !BaseLevel.current.playing)
            {
                self.character.SetAnimatorNextState("Appear");
                self.character.SetAnimatorBool("Appear", true);
                return this;
            }
            else
                return self.character.returnState;
        }

        public override void OnExit()
        {
            self.character.SetAnimatorBool("Appear", false);
        }
    }

    private class DeathFallState : StateMachine.State
    {
        private BonusTrait self;

        public DeathFallState(BonusTrait s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            self.character.SetAnimatorNextState("DeathFall");
        }

        public override StateMachine.State Step()
        {
            if (self.character.isOnGround)
                return self._deathState;
            else
                return this;
        }
    }

    private class DeathState : StateMachine.State
    {
        private BonusTrait self;
        private float _endTime;

        public DeathState(BonusTrait s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            if (!self._gotIt)
                self.character.SetAnimatorNextState("DeathFail");
            else
                self.character.SetAnimatorNextState("DeathWin");
            self.character.SetAnimatorBool("Dead", true);
            if (self.deathSound)
                self.deathSound.Play();
            // Example: entering at fixedTime 10 with winDeathTime 1.5 ends at 11.5 when the bonus
            // was caught. Otherwise failDeathTime is added instead.
            _endTime = Time.fixedTime + ((self._gotIt) ? self.winDeathTime : self.failDeathTime);
        }

        public override State Step()
        {
            if (Time.fixedTime < _endTime)
                return this;

            return null;
        }

        public override void OnExit()
        {
            // The life is granted only if _gotIt is still set. OnLevelWon clears the flag when it
            // grants, so a catch followed by a level win pays one life, not two. The object is
            // then deactivated.
            if (self._gotIt)
            {
                GameManager.instance.GrantLife(1);
                self._gotIt = false;
            }
            self.character.gameObject.SetActive(false);
        }
    }

    private class TauntFallState : StateMachine.State
    {
        private BonusTrait self;

        public ICharacter character;

        public TauntFallState(BonusTrait s)
        {
            self = s;
        }
        
        public override StateMachine.State Step()
        {
            // Reads its own character field rather than self.character.
            if (character.isOnGround)
                return self._tauntState;
            return this;
        }

        public override void OnExit()
        {
            character = null;
        }
    }

    private class TauntState : StateMachine.State
    {
        private BonusTrait self;
        private float _endTime;

        public TauntState(BonusTrait s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            self.character.SetAnimatorNextState("Taunt");
            self.character.SetAnimatorBool("Taunt", true);
            // The taunt lasts tauntTime seconds of fixed time. After that, Step returns
            // returnState, and OnExit clears the Taunt flag.
            _endTime = Time.fixedTime + self.tauntTime;
        }

        public override StateMachine.State Step()
        {
            if (Time.fixedTime > _endTime)
                return self.character.returnState;
            return this;
        }

        public override void OnExit()
        {
            self.character.SetAnimatorBool("Taunt", false);
        }
    }

    /// <summary>
    /// Kills the bonus through OnKill without setting _gotIt, so an uncaught bonus plays the fail
    /// death. A life is granted here only if an earlier catch left _gotIt set, and clearing the
    /// flag keeps DeathState.OnExit from granting again.
    /// </summary>
    public virtual void OnLevelWon()
    {
        OnKill();
        if (_gotIt)
        {
            GameManager.instance.GrantLife(1);
            _gotIt = false;
        }
    }

    public virtual void OnLevelDisapear()
    {
    }
}
