/*
 * Plays named Animator states for a map dot; Reveal also plays the attached AudioSource, while
 * Show, Go and Gris only switch animation.
 */
using UnityEngine;

public class MapDot : MonoBehaviour
{
    private Animator mAnimator;
    private AudioSource mSound;

    private void Awake()
    {
        mAnimator = GetComponent<Animator>();
        mSound = GetComponent<AudioSource>();
    }

    public void Reveal()
    {
        mAnimator.Play("Dot_Bounce");
        mSound.Play();
    }

    public void Show()
    {
        mAnimator.Play("Dot_Visible");
    }

    public void Go()
    {
        mAnimator.Play("Dot_Start");
    }

    public void Gris()
    {
        mAnimator.Play("Dot_Disable");
    }
}
