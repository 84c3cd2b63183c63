/*
 * Links three sliders to volume parameters of an AudioMixer: on start it reads each parameter and
 * converts it to a 0 to 1 slider position, and each slider callback converts back and writes the
 * parameter. The mapping is linear across -20 to 0 dB, with slider zero meaning the mute level of
 * -80 dB.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioMenu : AnimatedSubMenu
{
    public AudioMixer mainMixer;

    private MenuSlider masterSlider;
    private MenuSlider sfxSlider;
    private MenuSlider musicSlider;

    private const float volumeMute = -80;
    private const float volumeMin = -20;
    private const float volumeMax = 0;

    /// <summary>
    /// Example: -10 dB gives (-10 + 20) / 20 = 0.5; 0 dB gives 1; -80 or anything at or below -20
    /// gives 0.
    /// </summary>
    private float MixerToSliderValue(float mixerValue)
    {
        if(mixerValue <= volumeMin)
        {
            return 0;
        }
        else
        {
            return -(volumeMin - mixerValue) / 20;
        }
    }

    private float SliderToMixerValue(float sliderValue)
    {
        // A slider at or near zero sends the mute level instead of -20, so the bottom of the
        // slider silences the channel. Example: 0.5 gives 20 * 0.5 - 20 = -10.
        if(Mathf.Approximately(sliderValue, 0))
        {
            return volumeMute;
        }
        else
        {
            return 20 * sliderValue + volumeMin;
        }
    }

    protected override void Awake()
    {
        base.Awake();

        masterSlider = this.GetChildComponent<MenuSlider>("Master");
        sfxSlider = this.GetChildComponent<MenuSlider>("SFX");
        musicSlider = this.GetChildComponent<MenuSlider>("Music");
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        _helper.showValidate = false;
    }

    protected override void OnStart()
    {
        base.OnStart();

        float masterValue;
        mainMixer.GetFloat("MasterVolume", out masterValue);
        float sfxValue;
        // The effects slider is backed by the mixer parameter named SoundVolume.
        mainMixer.GetFloat("SoundVolume", out sfxValue);
        float musicValue;
        mainMixer.GetFloat("MusicVolume", out musicValue);
        masterValue = MixerToSliderValue(masterValue);
        sfxValue = MixerToSliderValue(sfxValue);
        musicValue = MixerToSliderValue(musicValue);

        masterSlider.value = masterValue;
        sfxSlider.value = sfxValue;
        musicSlider.value = musicValue;
    }

    public void OnMasterSliderChange(float val)
    {
        mainMixer.SetFloat("MasterVolume", SliderToMixerValue(val));
    }
    public void OnEffectsSliderChange(float val)
    {
        mainMixer.SetFloat("SoundVolume", SliderToMixerValue(val));
    }
    /// <summary>
    /// Only the effects slider has a move-sound callback here.
    /// </summary>
    public void OnEffectsSliderMoved()
    {
        MenuSoundManager.instance.Play(MenuSound.MOVE);
    }
    public void OnMusicSliderChange(float val)
    {
        mainMixer.SetFloat("MusicVolume", SliderToMixerValue(val));
    }
}
