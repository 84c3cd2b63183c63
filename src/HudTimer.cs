/*
 * Shows a countdown as mm:ss for time attack, with its length from the game manager, or for bonus
 * levels, with its length from the current bonus level. The clock starts on the first Update in
 * which the current level is playing, and the text is rebuilt only when the whole second changes,
 * which is also when the warning sounds at 3, 2 and 1 and the timeout sound at 0 play. The level
 * hooks play the disappear animation, or hide the timer and rearm the clock.
 */
using TMPro;

using UnityEngine;

[AutoInitialized]
public class HudTimer : PeldariaBehaviour, ILevelListener
{
  public AudioClip almostSound;
  public AudioClip timeoutSound;

  private TextMeshProUGUI text;
  private AudioSource audioSource;
  private Animator animator;

  private static char[] mText = new char[40];

  private float _startTime;

  private float _duration;

  private int _currentDisplayedTime;

  protected override void Awake() {
    base.Awake();
    this.text = this.GetChildComponent<TextMeshProUGUI>("Text");
    this.audioSource = this.GetComponent<AudioSource>();
    this.animator = this.GetComponent<Animator>();
  }

  protected override void OnStart() {
    if (GameManager.instance.playMode == PlayMode.TIME_ATTACK) {
      this.text.rectTransform.anchoredPosition = new Vector3(0, this.text.rectTransform.localPosition.y, 0);
      this._duration = GameManager.instance.playDuration;
      this.Display(GameManager.instance.playDuration);
    } else {
      // Outside time attack the current level is expected to be a BonusLevel, and its time gives
      // the duration.
      BonusLevel bonusLevel = BaseLevel.current as BonusLevel;
      this.text.rectTransform.anchoredPosition = new Vector3(-131, this.text.rectTransform.localPosition.y, 0);
      this._duration = bonusLevel.time;
      this.Display(bonusLevel.time);
    }

    // A value of -1 means not started; Update stores the real start time once the level is
    // playing.
    this._startTime = -1;
  }

  public void OnLevelWon() {
    this.animator.Play("Disappear");
  }

  public void OnLevelDisapear() {
    this.gameObject.SetActive(false);
    this._startTime = -1;
  }

  private void Update() {
    if (BaseLevel.current == null || !BaseLevel.current.playing) {
      return;
    }

    if (this._startTime < 0) {
      this._startTime = Time.time;
      // Forces the next Display to redraw, and since -1 is not above 3, 2, 1 or 0, no sound plays
      // on that first draw.
      this._currentDisplayedTime = -1;
    }

    // Adding 0.9 makes the truncated value round up for most of each second: with a 60 s duration,
    // 60 stays shown for the first 0.9 s and 0 appears once 59.9 s have passed; the value never
    // drops below 0.
    this.Display(Mathf.Max(this._duration - (Time.time - this._startTime) + 0.9f, 0));
  }

  private void Display(float time) {
    int timeInt = (int)time;

    if (this._currentDisplayedTime != timeInt) {
      // Plays once per change of the shown second that crosses 3, 2 or 1, so a jump from 5
      // straight to 1 plays it only once.
      if ((this._currentDisplayedTime > 3 && timeInt <= 3) ||
          (this._currentDisplayedTime > 2 && timeInt <= 2) ||
          (this._currentDisplayedTime > 1 && timeInt <= 1)) {
        this.audioSource.PlayOneShot(this.almostSound);
      }
      if (this._currentDisplayedTime > 0 && timeInt <= 0) {
        this.audioSource.PlayOneShot(this.timeoutSound);
      }

      // Example: 125 becomes 2 minutes and 5 seconds, written as 02:05 with zero padding to two
      // digits inside a monospace tag.
      int minutes = timeInt / 60;
      int seconds = timeInt - minutes * 60;

      int i = 0;
      HudTimer.mText[0] = '\0';
      Format.Append(ref i, HudTimer.mText, "<mspace=2.5em>");
      Format.AppendInt(ref i, HudTimer.mText, minutes, false, 2, '0');
      Format.Append(ref i, HudTimer.mText, ':');
      Format.AppendInt(ref i, HudTimer.mText, seconds, false, 2, '0');
      Format.Append(ref i, HudTimer.mText, "</mspace>");

      this.text.SetCharArray(HudTimer.mText);

      this._currentDisplayedTime = timeInt;
    }
  }

  public void Show() {
    if (GameManager.instance.playMode == PlayMode.COOP || GameManager.instance.playMode == PlayMode.TIME_ATTACK) {
      this.gameObject.SetActive(true);
    }
  }
}
