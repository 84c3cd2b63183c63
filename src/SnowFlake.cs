/*
 * Falling hazard driven by Actor's state machine. The move state shifts the body down by
 * fallVelocity each fixed step. A trigger contact during that state tries a SNOWFLAKE hurt, and a
 * successful hurt switches to the explode state. The explode state plays the Death animation and
 * deactivates the object after deathTime seconds. fallVelocity is not serialized, so it stays 0
 * unless code sets it.
 */
using UnityEngine;

public class SnowFlake : Actor
{
    public float deathTime;

    [System.NonSerialized]
    public float fallVelocity;

    /// <summary>
    /// `new` hides Actor's own body member with this Rigidbody2D, fetched in Awake.
    /// </summary>
    private new Rigidbody2D body;

    private class MoveState : StateMachine.State
    {
        private SnowFlake self;

        public MoveState(SnowFlake s)
        {
            self = s;
        }

        public override StateMachine.State Step()
        {
            var position = self.body.position;
            // E.g. fallVelocity 3 with fixedDeltaTime 0.02 moves 0.06 units per step.
            position += Vector2.down * self.fallVelocity * Time.fixedDeltaTime;
            self.body.MovePosition(position);

            return this;
        }

        public void NotifyTriggerEnter(Collider2D col)
        {
            // Only a hurt that returns a value switches state; the switch is made directly through
            // currentState instead of through Step's return.
            if (Attack.Hurt(AttackType.SNOWFLAKE, col.gameObject, self.gameObject).HasValue)
            {
                self.currentState = self.Exploding();
            }
        }
    }
    
    private class ExplodeState : StateMachine.State
    {
        private SnowFlake self;
        
        private float _endTime;

        public ExplodeState(SnowFlake s)
        {
            self = s;
        }

        public override void OnEnter()
        {
            self.SetAnimatorNextState("Death");
            _endTime = Time.fixedTime + self.deathTime;
        }

        public override StateMachine.State Step()
        {
            if (Time.fixedTime >= _endTime)
            {
                self.gameObject.SetActive(false);
            }

            return this;
        }
    }

    private MoveState _moveState;
    protected StateMachine.State Moving()
    {
        return _moveState;
    }
    
    private ExplodeState _explodeState;
    protected StateMachine.State Exploding()
    {
        return _explodeState;
    }
    
    protected override void Awake()
    {
        base.Awake();
        body = GetComponent<Rigidbody2D>();
        
        _moveState = new MoveState(this);
        _explodeState = new ExplodeState(this);
    }

    protected override void OnStart()
    {
        base.OnStart();
        // Movement begins at OnStart, not Awake, once Actor's own start work has run.
        currentState = Moving();
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        // Only the move state reacts, so contacts during the explosion are ignored and the flake
        // hurts at most once.
        if (currentState is MoveState moveState)
        {
            moveState.NotifyTriggerEnter(col);
        }
    }
}
