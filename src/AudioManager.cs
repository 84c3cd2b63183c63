using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public AudioMixer mainMixer = null;

    void Start()
    {
        // charger les volumes ou mettre des valeurs par défaut
        float masterVolume = PlayerPrefs.GetFloat("MasterVolume", -10.0f);
        float soundVolume = PlayerPrefs.GetFloat("SoundVolume", 0.0f);
        float musicVolume = PlayerPrefs.GetFloat("MusicVolume", 0.0f);

        // appliquer les volumes du mixer
        mainMixer.SetFloat("MasterVolume", masterVolume);
        mainMixer.SetFloat("SoundVolume", soundVolume);
        mainMixer.SetFloat("MusicVolume", musicVolume);
    }

    void OnApplicationQuit()
    {
        // récupérer les volumes du mixer
        float masterVolume;
        mainMixer.GetFloat("MasterVolume", out masterVolume);
        float soundVolume;
        mainMixer.GetFloat("SoundVolume", out soundVolume);
        float musicVolume;
        mainMixer.GetFloat("MusicVolume", out musicVolume);

        // sauvegarder les volumes
        PlayerPrefs.SetFloat("MasterVolume", masterVolume);
        PlayerPrefs.SetFloat("SoundVolume", soundVolume);
        PlayerPrefs.SetFloat("MusicVolume", musicVolume);
    }
}
