/*
 * Plays the end credits as a hand-driven sequence: each slide fades in, holds and fades out, then
 * a text block scrolls across the canvas, then a logo and a final thank-you panel fade in and out.
 * Kick creates the sequence, and Update advances it one step per frame through MoveNext. When the
 * sequence ends, or a held SUBMIT skips it, Finish goes to the time display or the title, chosen
 * by the static moveToEndGame flag. The skip button works the same way as in the cinematic class.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class Credits : PeldariaBehaviour, IRoot
{
    private const float skipButtonHideTime = 1f;
    private const float skipButtonLoadTime = 1f;

    /// <summary>
    /// Static, so it is set before the credits run and read only when Finish is reached.
    /// </summary>
    public static bool moveToEndGame;

    public AudioClip music;
    public float slideTime;
    public float thanksTime;
    public float logoTime;
    public float thankyouTime;
    public float fadeTime;
    public float scrollSpeed;
    public Canvas[] slides;
    public RectTransform others;
    public Image logo;
    public Canvas thankyou;

    private RectTransform _transform;
    private GameObject _skipButton;
    private Image _gauge;
    /// <summary>
    /// Null until Kick, which keeps Update idle before then.
    /// </summary>
    private IEnumerator _coroutine;
    private float _skipButtonHideTime;
    private float _skipTime;

    protected override void Awake()
    {
        base.Awake();

        _skipButton = GetChild("Canvas/SkipButton");
        _transform = this.GetChildComponent<RectTransform>("Canvas");
        _gauge = _skipButton.GetComponent<Image>();
    }

    protected override void OnStart()
    {
        // All credit elements start hidden; the sequence turns each one on when its turn comes.
        _skipTime = -1f;

        for (int n = 0; n < slides.Length; ++n)
            slides[n].gameObject.SetActive(false);

        others.gameObject.SetActive(false);

        logo.gameObject.SetActive(false);
    }

    public void PreKick()
    {
        Gradient2DRenderer.enable = false;
    }

    public virtual void Kick()
    {
        TimeManager.instance.locked = false;

        if (music != null)
            MusicManager.instance.Play(null, music);

        // The iterator is only created here and not handed to StartCoroutine, so it moves only
        // when Update calls MoveNext.
        _coroutine = Coroutine();
    }

    public void Halt()
    {
        MusicManager.instance.Stop(0.5f);
    }

    private void Update()
    {
        if (_coroutine == null)
            return;

        // MoveNext both runs the next frame of the sequence and reports whether any remains; false
        // means the last panel has faded out.
        if (!_coroutine.MoveNext())
        {
            _skipButton.SetActive(false);
            Finish();
        }
        else
        {
            if (!_skipButton.activeInHierarchy)
            {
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
                    if (_skipTime < 0f)
                        _skipTime = Time.time + skipButtonLoadTime;

                    // A completed hold calls Finish at once, without waiting for the sequence to
                    // end.
                    if (Time.time >= _skipTime)
                    {
                        _skipButton.SetActive(false);
                        Finish();
                    }
                    else
                    {
                        _skipButtonHideTime = Time.time + skipButtonHideTime;
                        _gauge.fillAmount = (1f - (_skipTime - Time.time)) / skipButtonLoadTime;
                    }
                }
                else
                {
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

    /// <summary>
    /// Each yield return null pauses for one frame. Each elapsed counter is advanced after the
    /// yield, so the first frame of every phase shows progress 0.
    /// </summary>
    public IEnumerator Coroutine()
    {
        for (int n = 0; n < slides.Length; ++n)
        {
            slides[n].gameObject.SetActive(true);

            CanvasGroup group = slides[n].GetComponent<CanvasGroup>();

            float elapsed = 0;

            while (elapsed < fadeTime)
            {
                // Clamp01 keeps alpha within 0 to 1 even if fadeTime is smaller than one frame.
                group.alpha = Mathf.Clamp01(elapsed / fadeTime);
                yield return null;
                elapsed += Time.deltaTime;
            }

            group.alpha = 1;

            elapsed = 0;
            // The slide at index 4 holds for thanksTime; every other slide holds for slideTime.
            float time = (n != 4 ? slideTime : thanksTime);

            while (elapsed < time)
            {
                yield return null;
                elapsed += Time.deltaTime;
            }

            elapsed = 0;

            while (elapsed < fadeTime)
            {
                group.alpha = 1f - Mathf.Clamp01(elapsed / fadeTime);
                yield return null;
                elapsed += Time.deltaTime;
            }

            slides[n].gameObject.SetActive(false);
        }

        others.gameObject.SetActive(true);

        // bottom puts the top edge of others at the bottom edge of the canvas, and top puts its
        // bottom edge at the canvas top. The distance between them equals the numerator of
        // scrollTime, so the block moves at scrollSpeed. For a 1080-high canvas, a 3000-high block
        // and a speed of 200, scrollTime is 4080 / 200 = 20.4 s.
        float bottom = _transform.offsetMin.y - others.offsetMax.y;
        float top = _transform.offsetMax.y - others.offsetMin.y;
        float scrollTime = ((_transform.offsetMax.y - _transform.offsetMin.y) + (others.offsetMax.y - others.offsetMin.y)) / scrollSpeed;

        float elapsed2 = 0;

        while (elapsed2 < scrollTime)
        {
            // x is fixed at 0; only the vertical position is interpolated from bottom to top.
            others.anchoredPosition = new Vector2(0f, Mathf.Lerp(bottom, top, elapsed2 / scrollTime));
            yield return null;
            elapsed2 += Time.deltaTime;
        }

        others.gameObject.SetActive(false);

        logo.gameObject.SetActive(true);

        elapsed2 = 0;

        while (elapsed2 < fadeTime)
        {
            logo.color = new Color(1, 1, 1, Mathf.Clamp01(elapsed2 / fadeTime));
            yield return null;
            elapsed2 += Time.deltaTime;
        }

        // Full opacity is set after the loop because the last frame of the fade-in stops short of
        // alpha 1.
        logo.color = new Color(1, 1, 1, 1);
        elapsed2 = 0;

        while (elapsed2 < logoTime)
        {
            yield return null;
            elapsed2 += Time.deltaTime;
        }

        elapsed2 = 0;

        while (elapsed2 < fadeTime)
        {
            logo.color = new Color(1, 1, 1, 1f - Mathf.Clamp01(elapsed2 / fadeTime));
            yield return null;
            elapsed2 += Time.deltaTime;
        }

        logo.gameObject.SetActive(false);

        thankyou.gameObject.SetActive(true);

        {
            CanvasGroup group = thankyou.GetComponent<CanvasGroup>();

            float elapsed = 0;

            while (elapsed < fadeTime)
            {
                group.alpha = Mathf.Clamp01(elapsed / fadeTime);
                yield return null;
                elapsed += Time.deltaTime;
            }

            group.alpha = 1;

            elapsed = 0;

            while (elapsed < thankyouTime)
            {
                yield return null;
                elapsed += Time.deltaTime;
            }

            elapsed = 0;

            while (elapsed < fadeTime)
            {
                group.alpha = 1f - Mathf.Clamp01(elapsed / fadeTime);
                yield return null;
                elapsed += Time.deltaTime;
            }
        }

        thankyou.gameObject.SetActive(false);
    }

    /// <summary>
    /// Called both when the sequence ends and when it is skipped.
    /// </summary>
    protected void Finish()
    {
        if (moveToEndGame)
            GameManager.instance.GoToTimeDisplay();
        else
            GameManager.instance.GoToTitle();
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
