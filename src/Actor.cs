/*
 * Base for the game's moving objects. It keeps a StateMachine that is stepped on every
 * FixedUpdate, a dead flag cleared on start, and animator state requests that are deferred to the
 * next Update. Awake creates the machine, so currentState is usable only after Awake. When its
 * level disappears, an actor with a recorded pool is deactivated and moved back under that pool.
 */
using UnityEngine;

public class Actor : PeldariaBehaviour, IActor, ILevelListener
{
    protected Animator _animator;
    /// <summary>
    /// The animator state name to play on the next Update; null means nothing is pending.
    /// </summary>
    protected string _animatorNextState;

    private StateMachine _stateMachine;
    private StateMachine.State _returnState;
    private bool _isDead;
    private Transform _originalParent;

    public StateMachine.State currentState
    {
        get { return _stateMachine.GetState(); }
        set { _stateMachine.SetState(value); }
    }

    public StateMachine.State returnState
    {
        get { return _returnState; }
        set { _returnState = value; }
    }

    public virtual Vector2 position
    {
        get { return transform.position; }
        set { transform.position = value; }
    }

    public bool isDead
    {
        get { return _isDead; }
    }

    public void SetDead()
    {
        _isDead = true;
    }

    public void SetAnimatorNextState(string nextState)
    {
        _animatorNextState = nextState;
    }

    public void SetAnimatorBool(string name, bool value)
    {
        // Actors without an Animator ignore animation calls.
        if (_animator != null)
            _animator.SetBool(name, value);
    }

    // The pool that owns this actor: it goes back there when its level disappears
    public void SetOriginalParent(Transform parent)
    {
        _originalParent = parent;
    }

    public virtual void OnLevelWon()
    {
    }

    public virtual void OnLevelDisapear()
    {
        // An actor without an owning pool is left where it is.
        if (_originalParent != null)
        {
            gameObject.SetActive(false);
            transform.SetParent(_originalParent, false);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        _animator = GetComponent<Animator>();
        _stateMachine = new StateMachine();
    }

    protected override void OnStart()
    {
        base.OnStart();

        _isDead = false;
    }

    protected virtual void OnDisable()
    {
        // The Animator restarts from its entry state when enabled again
        _animatorNextState = null;
    }

    protected virtual void Update()
    {
        if (_animatorNextState != null)
        {
            if (_animator != null)
                _animator.Play(_animatorNextState);
            // Cleared even without an Animator, so a request is never kept for later.
            _animatorNextState = null;
        }
    }

    protected virtual void FixedUpdate()
    {
        _stateMachine.Step();
    }
}
