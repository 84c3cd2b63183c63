/*
 * Spawns one enemy from a set of object pools through a three-state cycle stepped in FixedUpdate:
 * idle, then a warning phase lasting spawnPrepareTime, then a spawning phase lasting spawnTime,
 * then idle again. Spawn is the outside request, and it only moves the machine out of idle, so a
 * call made while a cycle is running is accepted but changes nothing. The enemy is taken from a
 * pool at the moment the spawning phase is entered. Each state reaches the animator, timings and
 * pools through the owning component it holds.
 */
using UnityEngine;

public class EnemySpawn : MonoBehaviour
{
  [Space]
  public Pool[] pools;

  public float spawnPrepareTime;

  public float spawnTime;

  public bool isAboutToSpawn { get { return this._stateMachine.GetState() == this._aboutToSpawnState; } }

  private Animator _animator;

  private StateMachine _stateMachine;

  private IdleState _idleState;

  private AboutToSpawnState _aboutToSpawnState;

  private SpawningState _spawningState;

  private class IdleState : StateMachine.State {
    private EnemySpawn self;

    public IdleState(EnemySpawn s) {
      this.self = s;
    }

    public override void OnEnter() {
      this.self._animator.SetTrigger("Idle");
    }

    public override StateMachine.State Step() {
      // No automatic transitions
      return this; // State Machine will stop here
    }
  }

  private class AboutToSpawnState : StateMachine.State {
    private EnemySpawn self;

    private float _endTime;

    public AboutToSpawnState(EnemySpawn s) {
      this.self = s;
    }

    public override void OnEnter() {
      this.self._animator.SetTrigger("About");
      this._endTime = Time.fixedTime + this.self.spawnPrepareTime;
    }

    public override StateMachine.State Step() {
      if (Time.fixedTime >= this._endTime) {
        return this.self._spawningState;
      }

      return this; // State Machine will stop here
    }
  }

  private class SpawningState : StateMachine.State {
    private EnemySpawn self;

    private float _endTime;

    public SpawningState(EnemySpawn s) {
      this.self = s;
    }

    public override void OnEnter() {
      this.self._animator.SetTrigger("Spawn");
      this._endTime = Time.fixedTime + this.self.spawnTime;


      // Spawn enemy
      int index = Rand.Int(0, this.self.pools.Length - 1);
      for (int i = 0 ; i < this.self.pools.Length; ++i) {
        if (this.self.pools[index].GetNbAvailable() > 0) {
          GameObject go = this.self.pools[index].Get();
          if (go != null) {
            go.transform.position = this.self.transform.position;
            go.SetActive(true);
          }
          break;
        } else {
          index = (index + 1) % this.self.pools.Length;
        }
      }
    }

    public override StateMachine.State Step() {
      if (Time.fixedTime >= this._endTime) {
        return this.self._idleState;
      }

      return this; // State Machine will stop here
    }
  }

  private void Awake() {
    this._animator = this.GetComponent<Animator>();

    this._stateMachine = new StateMachine();

    this._idleState = new IdleState(this);
    this._aboutToSpawnState = new AboutToSpawnState(this);
    this._spawningState = new SpawningState(this);
  }

  private void Start() {
    // When spawning is disabled no state is set, so the idle check in Spawn never passes and this
    // spawner stays inert.
    if (GameManager.instance.enemySpawnEnabled) {
      this._stateMachine.SetState(this._idleState);
    }
  }

  private void FixedUpdate() {
    this._stateMachine.Step();
  }

  /// <summary>
  /// Returns false when there are no pools or none has an object available at call time;
  /// availability is checked again only when the spawning phase starts, after spawnPrepareTime.
  /// </summary>
  public bool Spawn() {
    if (this.pools.Length == 0) {
      return false;
    }

    bool atLeastOneAvailable = false;
    for (int i = 0; i < this.pools.Length; ++i) {
      if (this.pools[i].GetNbAvailable() > 0) {
        atLeastOneAvailable = true;
        break;
      }
    }
    if (!atLeastOneAvailable) {
      return false;
    }

    if (this._stateMachine.GetState() == this._idleState) {
      this._stateMachine.SetState(this._aboutToSpawnState);
    }

    return true;
  }
}
