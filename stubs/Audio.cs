// Stand-in for Unity's audio (AudioClip, AudioSource, AudioListener, AudioSettings, UnityEngine.Audio's mixer), written
// from the game's calls: nothing is heard, but sources play their clip for its length on the audio clock, and the mixer
// holds its exposed parameters and the snapshot last transitioned to.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        int _samples, _frequency;

        AudioClip() { }

        // A clip of lengthSamples samples per channel at frequency Hz (the host makes its sounds with it).
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, _samples = lengthSamples, _frequency = frequency };
        }

        // In seconds.
        public float length { get { return _frequency > 0 ? (float)_samples / _frequency : 0f; } }
    }

    public static class AudioSettings
    {
        // The audio clock, in seconds: it runs with real time, whatever the time scale or the pause.
        public static double dspTime { get { return Time.unscaledTime; } }
    }

    public class AudioListener : Behaviour
    {
        static bool _pause;
        static double _pausedSince, _pausedBefore;

        // While paused, the sources that do not ignore the pause stand still.
        public static bool pause
        {
            get { return _pause; }
            set
            {
                if (_pause == value) return;
                _pause = value;
                if (value) _pausedSince = AudioSettings.dspTime;
                else _pausedBefore += AudioSettings.dspTime - _pausedSince;
            }
        }

        // For Engine.Reset: the clock restarts, unpaused.
        internal static void Reset()
        {
            _pause = false;
            _pausedSince = _pausedBefore = 0.0;
        }

        // The time spent paused since the start, on the audio clock.
        internal static double pausedTime { get { return _pausedBefore + (_pause ? AudioSettings.dspTime - _pausedSince : 0.0); } }
    }

    public class AudioSource : Behaviour
    {
        struct Playing
        {
            public AudioClip clip;
            public double start, pausedAtStart;
            public float pitch;
        }

        Playing _main;
        bool _mainOn;
        List<Playing> _oneShots = new List<Playing>();

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool ignoreListenerPause { get; set; }

        public void Play() { PlayScheduled(AudioSettings.dspTime); }

        // Plays the clip from the given time of the audio clock (a time to come: it counts as playing already).
        public void PlayScheduled(double time)
        {
            _mainOn = clip != null && isActiveAndEnabled;
            _main = Begin(clip, time);
        }

        // Plays the clip over whatever plays, without changing clip.
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || !isActiveAndEnabled) return;
            _oneShots.RemoveAll(p => !Runs(p, false));
            _oneShots.Add(Begin(clip, AudioSettings.dspTime));
        }

        public void Stop()
        {
            _mainOn = false;
            _oneShots.Clear();
        }

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled) return false;
                if (_mainOn && Runs(_main, loop)) return true;
                foreach (Playing p in _oneShots)
                    if (Runs(p, false)) return true;
                return false;
            }
        }

        Playing Begin(AudioClip c, double time)
        {
            return new Playing { clip = c, start = time, pausedAtStart = AudioListener.pausedTime, pitch = pitch };
        }

        // A clip plays until it has run for its length (shorter at a higher pitch), unless it loops.
        bool Runs(Playing p, bool looping)
        {
            if (p.clip == null) return false;
            if (looping) return true;
            double elapsed = AudioSettings.dspTime - p.start;
            if (!ignoreListenerPause) elapsed -= AudioListener.pausedTime - p.pausedAtStart;
            float speed = Mathf.Abs(p.pitch);
            return speed > 0f && elapsed * speed < p.clip.length;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        Dictionary<string, float> _parameters = new Dictionary<string, float>();

        AudioMixer() { }

        // A mixer with the parameters it exposes, each at 0 (dB) until set.
        public AudioMixer(params string[] exposedParameters)
        {
            foreach (string p in exposedParameters) _parameters[p] = 0f;
        }

        // The snapshot that the last TransitionTo went to, and over how many seconds.
        public AudioMixerSnapshot currentSnapshot { get; internal set; }
        public float transitionTime { get; internal set; }

        public bool SetFloat(string name, float value)
        {
            _parameters[name] = value;
            return true;
        }

        // False (and 0) for a parameter that is neither exposed nor set.
        public bool GetFloat(string name, out float value)
        {
            return _parameters.TryGetValue(name, out value);
        }
    }

    public class AudioMixerSnapshot : Object
    {
        AudioMixerSnapshot() { }

        public AudioMixerSnapshot(AudioMixer mixer, string name)
        {
            audioMixer = mixer;
            this.name = name;
        }

        // Null for a snapshot loaded alone (Resources.Load gives it no mixer).
        public AudioMixer audioMixer { get; private set; }

        // The mixer goes to this snapshot over timeToReach seconds.
        public void TransitionTo(float timeToReach)
        {
            if (audioMixer == null) return;
            audioMixer.currentSnapshot = this;
            audioMixer.transitionTime = timeToReach;
        }
    }
}
