/*
 * Runs a level's lifecycle as a four-state machine stepped every FixedUpdate: appear (spawn
 * players, start music, wait levelAppearTime), post-appear (wait the seconds returned by
 * OnPostAppear), play (poll IsOver each step) and victory (freeze the animator, notify
 * ILevelListeners, wait levelWinTime, then call OnVictoryFinished). Subclasses supply those four
 * hooks, and the shared states call them through the `self` back-reference. Awake builds the
 * states and deactivates the object. PreKick makes this the current level, shows the HUD and
 * gradient, and activates the object. Kick then collects the flowers and enters the appear state.
 * Halt notifies listeners and clears the current level.
 */
using System.Collections;
using UnityEngine;

public abstract class BaseLevel : Register, IRoot
{
    /// <summary>
    /// Set by PreKick and cleared by Halt, so it is null outside a level's active span.
    /// </summary>
    private static BaseLevel _current;
    public static BaseLevel current
    {
        get { return _current; }
    }

    public AudioClip intro;
    public AudioClip loop;

    public bool dark;
    public float darkStart;
    public float darkEnd;

    [Space]
    public Color gradient;

    private Animator _animator;
    /// <summary>
    /// Filled by Kick from every object tagged "Flower", so subclass code reading it must run after
    /// Kick; an entry is null if a tagged object has no IFlower component.
    /// </summary>
    protected IFlower[] _flowers;
    public IFlower[] flowers
    {
        get { return _flowers; }
    }

    private StateMachine _stateMachine;

    /// <summary>
    /// True only while PlayState is the active state: its OnEnter sets it and its OnExit clears it.
    /// </summary>
    private bool _playing;
    public bool playing
    {
        get { return _playing;  }
    }
    
    #region State
    
    private class AppearState : StateMachine.State
    {
        private BaseLevel self;
        
        private float _endTime;

        public AppearState(BaseLevel s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            TimeManager.instance.locked = false;
            
            // Fixed time is used because the states are stepped from FixedUpdate.
            _endTime = Time.fixedTime + GameManager.instance.levelAppearTime;
            
            GameManager.instance.SpawnAllPlayers();
            
            // Music starts only when a loop clip is assigned; without one the previous music is
            // left as is.
            if (self.loop != null)
                MusicManager.instance.Play(self.intro, self.loop, 0f);
        }

        public override StateMachine.State Step()
        {
            if (Time.fixedTime >= _endTime)
                return self.PostAppearing();

            return this;
        }
    }
    
    private class PostAppearState : StateMachine.State
    {
        private BaseLevel self;
        
        private float _endTime;

        public PostAppearState(BaseLevel s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            // The subclass hook does its post-appear work and returns the delay in seconds; a
            // return of 0 lets the next Step move straight to play.
            _endTime = Time.fixedTime + self.OnPostAppear();
        }

        public override StateMachine.State Step()
        {
            if (Time.fixedTime >= _endTime)
                return self.Playing();

            return this;
        }
    }
    
    private class PlayState : StateMachine.State
    {
        private BaseLevel self;

        public PlayState(BaseLevel s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            self._playing = true;
            self.OnPlaying();
        }

        public override StateMachine.State Step()
        {
            // IsOver is called once per fixed step while playing, so subclasses also use it as
            // their per-step update (spawning, phase changes).
            if (self.IsOver())
                return self.Victory();

            return this;
        }

        public override void OnExit()
        {
            self._playing = false;
        }
    }
    
    private class VictoryState : StateMachine.CoroutineState
    {
        private BaseLevel self;

        public VictoryState(BaseLevel s)
        {
            self = s;
        }

        public override IEnumerator Coroutine()
        {
            if (self._animator != null)
                self._animator.speed = 0f;
            
            var enumerator = new Listener.Enumerator<ILevelListener>();
            while (enumerator.MoveNext())
                enumerator.Current.OnLevelWon();
            
            var endTime = Time.fixedTime + GameManager.instance.levelWinTime;
            // Yields once per step until levelWinTime seconds of fixed time have passed, e.g.
            // levelWinTime 3 holds the victory pose for 3 seconds.
            while (Time.fixedTime < endTime)
                yield return this;
            
            // The subclass decides where the game goes next (next level, ending or versus
            // results).
            self.OnVictoryFinished();
            
            yield return null;
        }
    }
    
    private AppearState _appearState;
    public StateMachine.State Appearing()
    {
        return _appearState;
    }
    
    private PostAppearState _postAppearState;
    public StateMachine.State PostAppearing()
    {
        return _postAppearState;
    }
    
    private PlayState _playState;
    public StateMachine.State Playing()
    {
        return _playState;
    }

    private VictoryState _victoryState;
    public StateMachine.State Victory()
    {
        return _victoryState;
    }

    #endregion

    protected abstract float OnPostAppear();
    protected abstract void OnPlaying();
    protected abstract bool IsOver();
    protected abstract void OnVictoryFinished();

    /// <summary>
    /// The states are built once and reused; Appearing(), Playing() and the others return these
    /// same instances.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        _animator = GetComponent<Animator>();
        _stateMachine = new StateMachine();

        _appearState = new AppearState(this);
        _postAppearState = new PostAppearState(this);
        _playState = new PlayState(this);
        _victoryState = new VictoryState(this);

        _playing = false;

        // Deactivated so the level stays hidden and receives no FixedUpdate until PreKick
        // activates it.
        gameObject.SetActive(false);
    }

    public virtual void PreKick()
    {
        _current = this;
        
        HudManager.instance.gameObject.SetActive(true);
        
        Gradient2DRenderer.color = gradient;
        Gradient2DRenderer.enable = true;
        
        gameObject.SetActive(true);
    }

    public virtual void Kick()
    {
        // Find all flowers

        var flowerObjs = GameObject.FindGameObjectsWithTag("Flower");
        // Flowers are gathered here rather than in Awake, once the level's objects are active.
        _flowers = new IFlower[flowerObjs.Length];
        for (int i = 0; i < flowerObjs.Length; i++)
            _flowers[i] = flowerObjs[i].GetComponent<IFlower>();

        // Start level

        _stateMachine.SetState(Appearing());
    }

    public virtual void Halt()
    {
        // Every registered ILevelListener gets OnLevelDisapear before the current level is
        // cleared.
        var enumerator = new Listener.Enumerator<ILevelListener>();
        while (enumerator.MoveNext())
            enumerator.Current.OnLevelDisapear();
        
        _current = null;
    }

    private void FixedUpdate()
    {
        // The state machine is the only thing that advances the level; Kick gives it its first
        // state.
        _stateMachine.Step();
    }

    #region IRoot
    
    GameObject IRoot.gameObject
    {
        get { return gameObject; }
    }

    Transform IRoot.transform
    {
        get { return transform; }
    }
    
    #endregion
}
