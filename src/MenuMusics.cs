using UnityEngine;

/*
 * Use this class to store all musics related to the Title Screen. It prevent
 * the duplication of musics across the different menus.
 */
public class MenuMusics : ScriptableObject
{
    /// <summary>
    /// Each intro/loop pair is passed to MusicManager.Play. The menus skip their music when the
    /// loop is null.
    /// </summary>
    public AudioClip menuIntro;
    public AudioClip menuLoop;

    [Space]
    public AudioClip charaSelectIntro;
    public AudioClip charaSelectLoop;
}
