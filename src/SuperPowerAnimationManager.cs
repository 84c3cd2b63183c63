/*
 * Queues super power animations by their state names and plays them one by one, each for duration
 * seconds of unscaled time. Request starts playback only when nothing is playing; after that,
 * Update moves on once the end time passes. TimeManager's cinematic flag stays true from the first
 * play until the queue runs empty.
 */
using System.Collections.Generic;
using UnityEngine;

// Plays the full-screen cut-in of each super power, one request after the other; the game waits meanwhile
public class SuperPowerAnimationManager : MonoBehaviour
{
    public static SuperPowerAnimationManager instance;

    public float duration;

    private Animator _animator;
    private Queue<SuperPowerAnimation> _requests;
    private bool _playing;
    private float _endTime;

    public SuperPowerAnimationManager()
    {
        instance = this;
        _requests = new Queue<SuperPowerAnimation>();
    }

    private void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    public void Request(SuperPowerAnimation animation)
    {
        if (animation == SuperPowerAnimation.NONE)
            return;

        _requests.Enqueue(animation);
        if (!_playing)
            PlayNext();
    }

    private void PlayNext()
    {
        if (_requests.Count == 0)
        {
            _playing = false;
            TimeManager.instance.cinematic = false;
            return;
        }

        SuperPowerAnimation animation = _requests.Dequeue();
        // Before Awake the animator is unset, but the request is still timed and still holds the
        // cinematic flag.
        if (_animator != null)
            _animator.Play(animation.ToString());

        _playing = true;
        _endTime = Time.unscaledTime + duration;
        TimeManager.instance.cinematic = true;
    }

    private void Update()
    {
        if (_playing && Time.unscaledTime >= _endTime)
            PlayNext();
    }
}
