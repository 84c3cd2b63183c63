/*
 * Holds the flags that stop game time (pause, lost focus, lock, cinematic and overlay) and sets
 * Time.timeScale to 0 while any of them is on, and to 1 otherwise. Each setter recomputes the
 * scale at once. The constructor registers the object as the static instance. OnEnable resets the
 * flags with lock on, so time stays frozen until something unlocks it.
 */
using UnityEngine;

public class TimeManager : MonoBehaviour {
    
    public static TimeManager instance;

    private bool _isPaused;
    private bool _hasFocus;
    private bool _isLocked;
    private bool _cinematic;
    private bool _overlay;

    public TimeManager()
    {
        instance = this;
    }

    void OnEnable()
    {
        _isPaused = false;
        _hasFocus = true;
        _isLocked = true;
        _cinematic = false;
        _overlay = false;
        UpdateTimeScale();
    }

    void OnApplicationFocus(bool focus)
    {
        _hasFocus = focus;
        UpdateTimeScale();
    }

    public bool paused {
        get { return _isPaused;  }
        set {
            _isPaused = value;
            UpdateTimeScale();
        }
    }

    public bool locked
    {
        get { return _isLocked; }
        set
        {
            _isLocked = value;
            UpdateTimeScale();
        }
    }

    public bool overlay
    {
        get { return _overlay; }
        set
        {
            _overlay = value;
            UpdateTimeScale();
        }
    }

    public bool focused {
        get { return _hasFocus; }
    }

    public bool cinematic
    {
        get { return _cinematic; }
        set
        {
            _cinematic = value;
            UpdateTimeScale();
        }
    }

    /// <summary>
    /// Unlike gameRunning, this ignores the cinematic flag, so it stays true during a cinematic
    /// even though timeScale is then 0.
    /// </summary>
    public bool running {
        get { return _hasFocus && !_isPaused && !_isLocked && !_overlay; }
    }

    public bool gameRunning
    {
        get { return _hasFocus && !_isPaused && !_isLocked && !_cinematic && !_overlay; }
    }

    private void UpdateTimeScale()
    {
        // Example: paused false, focused, locked true gives 0; time resumes only when every flag
        // is clear.
        Time.timeScale = (_isPaused || !_hasFocus || _isLocked || _cinematic || _overlay) ? 0.0f : 1.0f;
    }
}
