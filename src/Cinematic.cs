/*
 * Runs a timed cutscene that starts on Kick and calls the subclass Finish when its duration runs
 * out or the player holds SUBMIT long enough to skip. Update drives everything from _endTime,
 * which stays -1 until Kick so nothing happens before that. Near the end the music fades out once.
 * The skip button appears after any input from a controller and hides again one second after
 * SUBMIT is released.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class Cinematic : PeldariaBehaviour, IRoot
{
    public float duration;

    public AudioClip music;
    public float musicFadeTime;

    private const float skipButtonHideTime = 1f;
    private const float skipButtonLoadTime = 1f;

    private GameObject _skipButton;
    private Image _gauge;
    private float _endTime;
    private float _skipButtonHideTime;
    private float _skipTime;
    private bool _musicFading;

    protected abstract void Finish();

    protected override void Awake()
    {
        base.Awake();

        _skipButton = GetChild("Canvas/SkipButton");
        _gauge = _skipButton.GetComponent<Image>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // A negative _endTime or _skipTime means not armed; Update returns early until Kick sets
        // _endTime.
        _endTime = -1f;
        _skipTime = -1f;
        _musicFading = false;
    }

    public void PreKick()
    {
        Gradient2DRenderer.enable = false;
    }

    public virtual void Kick()
    {
        TimeManager.instance.locked = false;
        // The cinematic ends at this absolute time unless it is skipped first.
        _endTime = Time.time + duration;

        if (music != null)
            MusicManager.instance.Play(null, music);
    }

    public void Halt()
    {
        // If the end-of-cinematic fade has already started, a second Stop call is not made.
        if (!_musicFading)
            MusicManager.instance.Stop(MenuSoundManager.instance.fadeTime);
    }

    private void Update()
    {
        if (_endTime < 0f)
            return;

        if (Time.time >= _endTime)
        {
            _endTime = -1f;

            _skipButton.SetActive(false);
            Finish();
        }
        else
        {
            // The fade starts once the time left drops to musicFadeTime, and _musicFading makes it
            // start only once.
            if (_endTime - Time.time <= musicFadeTime && !_musicFading)
            {
                MusicManager.instance.Stop(musicFadeTime);
                _musicFading = true;
            }

            if (!_skipButton.activeInHierarchy)
            {
                // A non-negative result is taken as the controller index that caused the input,
                // and that controller owns the skip prompt from then on.
                int n = InputManager.instance.AnyAnyButtonOrAxisChanged();

                if (n >= 0)
                {
                    InputDisplay.controller = n;

                    _skipButton.SetActive(true);
                    _gauge.fillAmount = 0;
                    _skipButtonHideTime = Time.time + skipButtonHideTime;
                    _skipTime = -1f;
                }
            }
            else
            {
                if (InputManager.instance.ButtonIsDown(InputDisplay.controller, GameButton.SUBMIT))
                {
                    // The skip deadline is set on the first held frame and kept while SUBMIT stays
                    // down; releasing resets it to -1.
                    if (_skipTime < 0f)
                        _skipTime = Time.time + skipButtonLoadTime;

                    if (Time.time >= _skipTime)
                    {
                        _endTime = -1f;

                        _skipButton.SetActive(false);
                        Finish();
                    }
                    else
                    {
                        _skipButtonHideTime = Time.time + skipButtonHideTime;
                        // With a 1 s load time, pressing at t = 10 sets _skipTime = 11; at t =
                        // 10.4 the fill is (1 - 0.6) / 1 = 0.4.
                        _gauge.fillAmount = (1f - (_skipTime - Time.time)) / skipButtonLoadTime;
                    }
                }
                else
                {
                    // The button stays visible until its hide time, which every held frame pushes
                    // one second ahead.
                    if (Time.time >= _skipButtonHideTime)
                    {
                        _skipButton.SetActive(false);
                    }

                    _gauge.fillAmount = 0;
                    _skipTime = -1f;
                }
            }
        }
    }

    #region IRoot Implementation

    GameObject IRoot.gameObject
    {
        get { return (gameObject); }
    }

    Transform IRoot.transform
    {
        get { return (transform); }
    }

    #endregion
}
