/*
 * Shows one player's HUD slot: avatar, a number that is the life count for the coop master and in
 * death match or the flower count in time attack, a super power gauge and the current power-up.
 * Player listener callbacks drive it and each ignores ids other than playerId. Update refreshes
 * the lock icons and the flower count and steps a small state machine that plays a rolling
 * power-up reveal. While the game is not running the animator is frozen and the roll does not
 * advance.
 */
using TMPro;

using UnityEngine;
using UnityEngine.UI;

public class PlayerHud : PeldariaBehaviour, IPlayerListener
{
  public int playerId;

  /// <summary>
  /// When set, the slot moves vertically whenever any player joins or leaves; see AdjustPosition.
  /// </summary>
  public bool top;

  public Sprite[] powerUpSprites;

  private Animator animator;

  private GameObject opened;

  private TextMeshProUGUI num;

  private Image avatar;

  private Image lifeCounterIcon;

  private Image lifeLockedIcon;

  private Image flowerCounterIcon;

  private Image powerGauge;

  private Image powerGaugeLock;

  private Image powerUpImage;

  private RectTransform powerUpScale;

  public float powerUpRollBlinkPeriod = 0.1f;

  private StateMachine _powerUpStateMachine;

  private Player _player;

  private int _num;

  private bool displayNbLife {
    get {
      return this._player != null &&
        ((GameManager.instance.playMode == PlayMode.COOP && this._player.isMaster) || GameManager.instance.playMode == PlayMode.DEATH_MATCH);
    }
  }

  private bool displayNbFlower {
    get {
      return this._player != null &&
        GameManager.instance.playMode == PlayMode.TIME_ATTACK;
    }
  }

  /// <summary>
  /// Uses the slot's own half height when a player exists beyond this slot and the parent's half
  /// height otherwise; outside coop the threshold is one slot further. Example in coop: playerId 0
  /// with 2 players gives 2 &gt; 1, so the own-height position is used.
  /// </summary>
  private void AdjustPosition() {
    int nbPlayer = GameManager.instance.GetNbPlayer();

    RectTransform rect = this.GetComponent<RectTransform>();
    RectTransform parentRect = this.transform.parent.GetComponent<RectTransform>();

    if ((GameManager.instance.playMode == PlayMode.COOP && nbPlayer > this.playerId + 1) ||
        (GameManager.instance.playMode != PlayMode.COOP && nbPlayer > this.playerId + 2)) {
      Vector2 pos = rect.anchoredPosition;
      pos.y = -rect.rect.height / 2f;
      rect.anchoredPosition = pos;
    } else {
      Vector2 pos = rect.anchoredPosition;
      pos.y = -parentRect.rect.height / 2f;
      rect.anchoredPosition = pos;
    }
  }

  /// <summary>
  /// Reveals the power-up by stepping through all power-up sprites, one per blink period, squeezing
  /// the image open and shut horizontally on each, and ending on the real one.
  /// </summary>
  private class PowerUpRollState: StateMachine.CoroutineState {
    private PlayerHud _self;

    public float _rollTime;
    private int _powerUpImageIndex;

    public PowerUpRollState(PlayerHud self) {
      this._self = self;
    }

    override public System.Collections.IEnumerator Coroutine() {
      PowerUpType powerUpType = this._self._player.powerUp;
      // Power-up values start at 1 for the first sprite, so the sprite index is the value minus
      // one.
      this._powerUpImageIndex = (int)powerUpType - 1;

      int nbRoll = (int)Mathf.Round(this._rollTime / this._self.powerUpRollBlinkPeriod);
      if (nbRoll < 0) {
        nbRoll = 0;
      }

      // Picks the starting sprite so that nbRoll steps forward land on the real one. Example: 4
      // sprites, index 2, rollTime 0.5 and period 0.1 give nbRoll 5 and a start of (2 + 4 - 1) % 4
      // = 1, then 2, 3, 0, 1, 2.
      int i = (this._powerUpImageIndex + (this._self.powerUpSprites.Length - (nbRoll % this._self.powerUpSprites.Length))) % this._self.powerUpSprites.Length;

      this._self.powerUpImage.enabled = true;
      this._self.powerUpImage.sprite = this._self.powerUpSprites[i];

      float blinkRemainingTime = this._self.powerUpRollBlinkPeriod;

      while (nbRoll > 0) {
        // Unscaled time keeps the blink speed independent of the time scale; Step is only called
        // while the game runs.
        blinkRemainingTime -= Time.unscaledDeltaTime;

        // The first half of a blink opens the x scale from 0 to 1 and the second half closes it to
        // 0. Example with period 0.1: 0.08 remaining gives 0.02 / 0.05 = 0.4.
        if (blinkRemainingTime > this._self.powerUpRollBlinkPeriod / 2f) {
          Vector3 scale = this._self.powerUpScale.localScale;
          float remaining = this._self.powerUpRollBlinkPeriod - blinkRemainingTime;
          scale.x = Mathf.Lerp(0, 1, remaining / (this._self.powerUpRollBlinkPeriod / 2f));
          this._self.powerUpScale.localScale = scale;
        } else {
          Vector3 scale = this._self.powerUpScale.localScale;
          float remaining = this._self.powerUpRollBlinkPeriod - blinkRemainingTime - (this._self.powerUpRollBlinkPeriod / 2f);
          scale.x = Mathf.Lerp(1, 0, remaining / (this._self.powerUpRollBlinkPeriod / 2f));
          this._self.powerUpScale.localScale = scale;
        }

        if (blinkRemainingTime <= 0) {
          i = (i + 1) % this._self.powerUpSprites.Length;
          this._self.powerUpImage.sprite = this._self.powerUpSprites[i];

          blinkRemainingTime = this._self.powerUpRollBlinkPeriod;
          --nbRoll;
        }

        // Yields once per pass, so one pass runs per state machine step.
        yield return this;
      }

      // Ends on the real sprite at full scale, whatever state the last blink was in.
      this._self.powerUpImage.sprite = this._self.powerUpSprites[this._powerUpImageIndex];
      this._self.powerUpScale.localScale = new Vector3(1, 1, 1);
      this._self.animator.SetTrigger("PowerUpBounce");

      yield break;
    }
  }

  /// <summary>
  /// The same state object is reused; the new roll time is stored on it before it is passed to
  /// SetState.
  /// </summary>
  protected StateMachine.State PowerUpRoll(float rollTime) {
    this._powerUpRollState._rollTime = rollTime;
    return this._powerUpRollState;
  }

  private PowerUpRollState _powerUpRollState;

  protected override void Awake() {
    base.Awake();

    this._powerUpStateMachine = new StateMachine();
    this._powerUpRollState = new PowerUpRollState(this);

    this.animator = this.GetComponent<Animator>();
    this.opened = this.GetChild("Opened");
    this.num = this.GetChildComponent<TextMeshProUGUI>("Opened/LifeNum");
    this.avatar = this.GetChildComponent<Image>("Opened/Avatar");
    this.lifeCounterIcon = this.GetChildComponent<Image>("Opened/LifeCounterIcon");
    this.lifeLockedIcon = this.GetChildComponent<Image>("Opened/LifeLockedIcon");
    this.flowerCounterIcon = this.GetChildComponent<Image>("Opened/FlowerCounterIcon");
    this.powerGauge = this.GetChildComponent<Image>("Opened/PowerGauge");
    this.powerGaugeLock = this.GetChildComponent<Image>("Opened/PowerGaugeLock");
    this.powerUpImage = this.GetChildComponent<Image>("Opened/PowerUpScale/PowerUp");
    this.powerUpScale = this.GetChildComponent<RectTransform>("Opened/PowerUpScale");
  }

  protected override void OnStart() {
    base.OnStart();

    // Syncs with a player that joined before this HUD started.
    if (GameManager.instance.HasPlayer(this.playerId)) {
      this.OnPlayerAdded(this.playerId);
    } else {
      this.OnPlayerRemoved(this.playerId);
    }
  }

  protected void OnDisable() {
    // Dropping the player makes the change and power-up callbacks ignore this slot until
    // OnPlayerAdded runs again.
    this._player = null;
  }

  private void Update() {
    // Pauses the HUD animations and the power-up roll together.
    if (!TimeManager.instance.gameRunning) {
      this.animator.speed = 0;
    } else {
      this.animator.speed = 1;
      this._powerUpStateMachine.Step();
    }

    this.powerGaugeLock.enabled = !GameManager.instance.superPowerAllowed;

    if (this.displayNbLife) {
      this.lifeCounterIcon.enabled = GameManager.instance.deathAllowed;
      this.lifeLockedIcon.enabled = !GameManager.instance.deathAllowed;
    }

    if (this.displayNbFlower) {
      // With no level the text is cleared and _num set to -1, so the next count is always written.
      if (BaseLevel.current == null) {
        this.num.text = string.Empty;
        this._num = -1;
      } else {
        int nbFlower = 0;
        IFlower[] flowers = BaseLevel.current.flowers;
        if (flowers != null) {
          for (int i = 0; i < flowers.Length; ++i) {
            // Counts the level's flowers currently held by this player's character.
            if (flowers[i].character == this._player.character) {
              ++nbFlower;
            }
          }

          if (nbFlower != this._num) {
            this.num.text = nbFlower.ToString();
            this._num = nbFlower;
          }
        }
      }
    }
  }

  public void OnPlayerAdded(int id) {
    // Runs before the id check because the layout depends on the number of players, not only on
    // this one.
    if (this.top) {
      this.AdjustPosition();
    }

    if (id != this.playerId) {
      return;
    }

    this.avatar.gameObject.SetActive(true);
    this.opened.SetActive(true);

    this._player = GameManager.instance.GetPlayer(this.playerId);
    this.animator.SetInteger("Character", this._player.character);

    // Syncs gauge, lives and dead state, then shows the current power-up without a roll.
    this.OnPlayerChanged(this.playerId);
    this.OnPlayerGotPowerUp(this.playerId, 0);

    if (this.displayNbLife) {
      this.lifeCounterIcon.enabled = GameManager.instance.deathAllowed;
      this.lifeLockedIcon.enabled = !GameManager.instance.deathAllowed;
      this.flowerCounterIcon.enabled = false;
      this.num.text = this._player.nbLife.ToString();
      this._num = this._player.nbLife;
    } else if (this.displayNbFlower) {
      this.lifeCounterIcon.enabled = false;
      this.lifeLockedIcon.enabled = false;
      this.flowerCounterIcon.enabled = true;
      // Update fills in the count.
      this.num.text = string.Empty;
    } else {
      this.lifeCounterIcon.enabled = false;
      this.lifeLockedIcon.enabled = false;
      this.flowerCounterIcon.enabled = false;
      this.num.text = string.Empty;
    }
  }

  public void OnPlayerRemoved(int id) {
    if (this.top) {
      this.AdjustPosition();
    }

    if (id != this.playerId) {
      return;
    }

    this._player = null;

    this.avatar.gameObject.SetActive(false);
    this.opened.SetActive(false);
  }

  public void OnPlayerChanged(int id) {
    if (id != this.playerId || this._player == null || !this.gameObject.activeInHierarchy) {
      return;
    }

    // While the super power is active the gauge shows what remains; otherwise it shows the charge
    // ratio, so 3 of 4 flowers gives 0.75.
    if (this._player.isUsingSuperPower) {
      this.powerGauge.fillAmount = this._player.remainingSuperPower;
    } else {
      this.powerGauge.fillAmount = (float)this._player.nbFlowerForSuperPower / (float)this._player.nbRequiredFlowerForSuperPower;
    }

    // Approximately keeps a full gauge from being missed through float rounding.
    this.animator.SetBool("PowerFull", Mathf.Approximately(this.powerGauge.fillAmount, 1));
    this.animator.SetBool("PowerUse", this._player.isUsingSuperPower);

    // The life text is rewritten only when the count changed.
    if (this.displayNbLife && this._player.nbLife != this._num) {
      this.num.text = this._player.nbLife.ToString();
      this._num = this._player.nbLife;
    }

    this.animator.SetBool("Dead", this._player.isDead);
  }

  public void OnPlayerGotPowerUp(int id, float rollTime) {
    if (id != this.playerId || this._player == null || !this.gameObject.activeInHierarchy) {
      return;
    }

    if (this._player.powerUp != PowerUpType.NONE) {
      // A positive roll time starts the rolling reveal; otherwise any running roll is cancelled
      // and the sprite is shown at once at native size.
      if (rollTime > 0) {
        this._powerUpStateMachine.SetState(this.PowerUpRoll(rollTime));
      } else {
        this._powerUpStateMachine.SetState(null);
        this.powerUpImage.enabled = true;
        this.powerUpImage.sprite = this.powerUpSprites[(int)this._player.powerUp - 1];
        this.powerUpImage.SetNativeSize();
      }
    } else {
      // With no power-up the roll stops and the image is hidden.
      this._powerUpStateMachine.SetState(null);
      this.powerUpImage.enabled = false;
    }
  }

  public void OnPlayerUsePowerUp(int id) {
    // Refreshes the power-up image without a roll.
    this.OnPlayerGotPowerUp(id, 0);
  }
}
