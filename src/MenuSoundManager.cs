using UnityEngine;

// Plays the menu sounds, also while the game is paused.
public class MenuSoundManager : PeldariaBehaviour
{
    public static MenuSoundManager instance;

    // Fade time of the musics started and stopped by the menus.
    public float fadeTime = 1f;

    private Sound[] _sounds;

    public MenuSoundManager()
    {
        instance = this;
    }

    protected override void Awake()
    {
        base.Awake();

        _sounds = new Sound[3];
        _sounds[(int)MenuSound.VALIDATE] = GetChildComponent<Sound>("Validate");
        _sounds[(int)MenuSound.MOVE] = GetChildComponent<Sound>("Move");
        _sounds[(int)MenuSound.BACK] = GetChildComponent<Sound>("Back");

        foreach (Sound s in _sounds)
            foreach (AudioSource source in s.sources)
                source.ignoreListenerPause = true;
    }

    public void Play(MenuSound sound)
    {
        _sounds[(int)sound].Play();
    }
}
