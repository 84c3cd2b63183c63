/*
 * Plays a random clip with random pitch and volume offsets around the first source's initial
 * settings, rotating through the sources so overlapping plays do not cut each other off. With
 * dontCut set, a call is dropped while any source is still playing.
 */
using UnityEngine;


public class Sound : MonoBehaviour
{
    public AudioSource[] sources = null;
    public AudioClip[] clips = null;
    public float pitchVariation = 0.0f;
    public float volumeVariation = 0.0f;

    public bool dontCut = false;

    private int _currentSource = 0;
    private float _originalPitch = 0.0f;
    private float _originalVolume = 0.0f;

    void OnEnable()
    {
        _currentSource = 0;
        _originalPitch = sources[0].pitch;
        _originalVolume = sources[0].volume;
    }

    public void Play(float delay = 0.0f)
    {
        if (dontCut)
        {
            for (int i = 0; i < sources.Length; ++i)
            {
                if (sources[i].isPlaying)
                {
                    return;
                }
            }
        }

        int index = Random.Range(0, clips.Length);
        // Random.Range on floats includes both ends, so a base pitch of 1 with a variation of 0.1
        // gives a pitch between 0.9 and 1.1.
        float pitch = _originalPitch + Random.Range(-pitchVariation, pitchVariation);
        float volume = _originalVolume + Random.Range(-volumeVariation, volumeVariation);

        sources[_currentSource].clip = clips[index];
        sources[_currentSource].pitch = pitch;
        sources[_currentSource].volume = volume;

        if (Mathf.Approximately(delay, 0.0f))
        {
            sources[_currentSource].Play();
        }
        else
        {
            sources[_currentSource].PlayScheduled(AudioSettings.dspTime + delay);
        }

        // With three sources, successive plays use indices 0, 1, 2, then 0 again.
        _currentSource = (_currentSource + 1) % sources.Length;
    }
}
