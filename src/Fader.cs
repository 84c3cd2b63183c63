/*
 * Fades a full-screen CanvasGroup. It starts opaque; Show and Hide only pick a direction, and
 * Update steps the alpha each frame on unscaled time until the fade ends. Clicks are blocked from
 * the start of a show until a hide has fully ended.
 */
using UnityEngine;

// Black overlay over the whole screen, on unscaled time so that it runs while the game is paused.
public class Fader : MonoBehaviour
{
    public static Fader instance;

    public float fadeTime = 0.5f;

    private CanvasGroup _group;
    private UIState _state;

    public Fader()
    {
        instance = this;
    }

    public UIState state
    {
        get { return _state; }
    }

    void Awake()
    {
        _group = GetComponent<CanvasGroup>();
        ShowInstant();
    }

    public void Show()
    {
        // From HIDING this reverses the fade midway, going up from the current alpha rather than
        // from zero.
        if (_state != UIState.SHOWN)
            _state = UIState.SHOWING;
    }

    public void Hide()
    {
        if (_state != UIState.HIDDEN)
            _state = UIState.HIDING;
    }

    public void ShowInstant()
    {
        _state = UIState.SHOWN;
        _group.alpha = 1f;
        _group.blocksRaycasts = true;
    }

    public void HideInstant()
    {
        _state = UIState.HIDDEN;
        _group.alpha = 0f;
        _group.blocksRaycasts = false;
    }

    void Update()
    {
        if (_state == UIState.SHOWING)
        {
            _group.blocksRaycasts = true;
            // A full fade takes fadeTime seconds: at 0.5 and 60 frames a second, each frame adds
            // about 0.033.
            _group.alpha = Mathf.Min(_group.alpha + Time.unscaledDeltaTime / fadeTime, 1f);
            if (_group.alpha >= 1f)
                _state = UIState.SHOWN;
        }
        else if (_state == UIState.HIDING)
        {
            _group.alpha = Mathf.Max(_group.alpha - Time.unscaledDeltaTime / fadeTime, 0f);
            if (_group.alpha <= 0f)
                HideInstant();
        }
    }
}
