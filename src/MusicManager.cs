/*
 * Plays music as an optional intro clip followed by a looping clip, alternating between two source
 * pairs so a new track can crossfade in through its mixer snapshot while the previous pair fades
 * out. The public Play picks the pair that is not current, schedules it on the DSP clock and
 * transitions to that pair's snapshot, while Stop transitions to snapshot0. Update counts down the
 * fade and then stops every pair that is not current. Awake must run before any call, since it
 * registers the static instance and lets all four sources keep playing while the listener is
 * paused.
 */
using UnityEngine;
using UnityEngine.Audio;

public class MusicManager : MonoBehaviour
{
    public static MusicManager instance = null;

    public AudioSource introSource1 = null;
    public AudioSource loopSource1 = null;
    public AudioSource introSource2 = null;
    public AudioSource loopSource2 = null;

    public AudioMixerSnapshot snapshot0 = null;
    public AudioMixerSnapshot snapshot1 = null;
    public AudioMixerSnapshot snapshot2 = null;

    /// <summary>
    /// Lead time added to every scheduled start: with a 4 s intro, the intro starts 0.1 s from now
    /// and the loop 4.1 s from now, right where the intro ends.
    /// </summary>
    private const float mercyTime = 0.1f;
    /// <summary>
    /// 0 means no pair is current, and 1 or 2 select the source pair and snapshot with that number.
    /// </summary>
    private int _currentState = 0;
    private float _transitionTime = 0.0f;

    void Awake()
    {
        MusicManager.instance = this;

        _currentState = 0;
        _transitionTime = 0.0f;

        introSource1.ignoreListenerPause = true;
        introSource2.ignoreListenerPause = true;
        loopSource1.ignoreListenerPause = true;
        loopSource2.ignoreListenerPause = true;
    }

    void StopUnusedSource()
    {
        if (_currentState != 1)
        {
            introSource1.Stop();
            loopSource1.Stop();
        }

        if (_currentState != 2)
        {
            introSource2.Stop();
            loopSource2.Stop();
        }
    }

    void Play(AudioClip intro, AudioClip loop, float time, AudioSource introSource, AudioSource loopSource, AudioMixerSnapshot snapshot)
    {
        loopSource.clip = loop;
        loopSource.loop = true;

        if (intro)
        {
            introSource.clip = intro;
            introSource.loop = false;
            introSource.PlayScheduled(AudioSettings.dspTime + mercyTime);
            loopSource.PlayScheduled(AudioSettings.dspTime + intro.length + mercyTime);
        }
        else
        {
            loopSource.PlayScheduled(AudioSettings.dspTime + mercyTime);
        }

        snapshot.TransitionTo(time);

        // With a fade, the old pair keeps playing until Update sees the countdown expire; without
        // one it is stopped at once.
        if (time > 0.0f)
        {
            _transitionTime = time;
        }
        else
        {
            _transitionTime = 0.0f;
            StopUnusedSource();
        }
    }

    public void Play(AudioClip intro, AudioClip loop, float time = 0.0f)
    {        
        // Asking for the loop the current pair already holds does nothing, so repeated calls do
        // not restart the track.
        if (_currentState == 1 && loopSource1.clip == loop || _currentState == 2 && loopSource2.clip == loop)
        {
            return;
        }

        // Starting from silence forces a zero fade, so the new track cuts in and the idle pair is
        // stopped immediately.
        if (_currentState == 0)
        {
            _currentState = 1;
            Play(intro, loop, 0.0f, introSource1, loopSource1, snapshot1);
        }
        else if (_currentState == 2)
        {
            _currentState = 1;
            Play(intro, loop, time, introSource1, loopSource1, snapshot1);
        }
        else
        {
            _currentState = 2;
            Play(intro, loop, time, introSource2, loopSource2, snapshot2);
        }
    }

    public void Stop(float time)
    {
        if (time > 0.0f)
        {
            snapshot0.TransitionTo(time);
            _transitionTime = time;
            // State drops to 0 now, so when the fade ends StopUnusedSource stops both pairs.
            _currentState = 0;
        }
        else
        {
            introSource1.Stop();
            introSource2.Stop();
            loopSource1.Stop();
            loopSource2.Stop();
            snapshot0.TransitionTo(0.0f);
            _transitionTime = 0.0f;
            _currentState = 0;
        }
    }

    void Update()
    {
        if (_transitionTime > 0.0f)
        {
            _transitionTime -= Time.deltaTime;

            if (_transitionTime <= 0.0f)
            {
                _transitionTime = 0.0f;
                StopUnusedSource();

                // Resets the state to 0 when no source of either pair is still playing after the
                // fade.
                if (!introSource1.isPlaying && !introSource2.isPlaying && !loopSource1.isPlaying && !loopSource2.isPlaying)
                {
                    _currentState = 0;
                }
            }
        }
    }
}
