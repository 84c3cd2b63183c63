/*
 * Animates one player's portrait on result screens. Each pose method reads the character of the
 * player at playerIndex from GameManager, maps ids 1 to 4 to an animator state, and plays it.
 * Death also plays a per-character clip after a delay. Every pose method does nothing while the
 * object is inactive, so callers can call them on a hidden portrait. Score shows a score label and
 * sets its text.
 */
using UnityEngine;
using TMPro;

public class PlayerImage : PeldariaBehaviour
{
    /// <summary>
    /// Index passed to GameManager.GetPlayer to find whose character this portrait shows.
    /// </summary>
    public int playerIndex;

    public AudioClip pralineDeathSound;
    public AudioClip vanilleDeathSound;
    public AudioClip reglisseDeathSound;
    public AudioClip anisDeathSound;


    Animator _animator;
    GameObject _score;
    TextMeshProUGUI _scoreText;
    AudioSource _audioSource;

    protected override void Awake()
    {
        base.Awake();

        _animator = GetComponent<Animator>();
        _score    = GetChild("Score");
        _scoreText = GetChildComponent<TextMeshProUGUI>("Score/Text");
        _audioSource = GetComponent<AudioSource>();
    }


    public void Move(float x)
    {
        // Only the x of the anchored position changes; y keeps its layout value.
        RectTransform rectTransform = GetComponent<RectTransform>();
        Vector2 p = rectTransform.anchoredPosition;
        p.x = x;
        rectTransform.anchoredPosition = p;
    }


    public void Idle()
    {
        if (!isActiveAndEnabled)
            return;

        // Character ids other than 1 to 4 match no case, so no animation is played.
        switch (GameManager.instance.GetPlayer(playerIndex).character)
        {
            case 1:
                _animator.Play("KukuIdle");
                break;

            case 2:
                _animator.Play("VanilleIdle");
                break;

            case 3:
                _animator.Play("ReglisseIdle");
                break;

            case 4:
                _animator.Play("AnisIdle");
                break;
        }
    }

    public void Cry()
    {
        if (!isActiveAndEnabled)
            return;

        switch (GameManager.instance.GetPlayer(playerIndex).character)
        {
            case 1:
                _animator.Play("KukuCry");
                break;

            case 2:
                _animator.Play("VanilleCry");
                break;

            case 3:
                _animator.Play("ReglisseCry");
                break;

            case 4:
                _animator.Play("AnisCry");
                break;
		}
    }

    public void Victory()
    {
        if (!isActiveAndEnabled)
            return;

        switch (GameManager.instance.GetPlayer(playerIndex).character)
        {
            case 1:
                _animator.Play("KukuVictory");
                break;

            case 2:
                _animator.Play("VanilleVictory");
                break;

            case 3:
                _animator.Play("ReglisseVictory");
                break;

            case 4:
                _animator.Play("AnisVictory");
                break;
		}
    }

    public void Death(float pSoundDelay)
    {
        if (!isActiveAndEnabled)
            return;

		// Stays null when the character's clip is not assigned, so the death animation then plays
		// without sound.
		AudioClip deathSound = null;

        switch (GameManager.instance.GetPlayer(playerIndex).character)
        {
            case 1:
                if(pralineDeathSound != null)
                    deathSound = pralineDeathSound;

                _animator.Play("KukuDeath");
                break;

            case 2:
                if(vanilleDeathSound != null)
                    deathSound = vanilleDeathSound;

                _animator.Play("VanilleDeath");
                break;

            case 3:
                if(reglisseDeathSound != null)
                    deathSound = reglisseDeathSound;

                _animator.Play("ReglisseDeath");
                break;

            case 4:
                if(anisDeathSound != null)
                    deathSound = anisDeathSound;

                _animator.Play("AnisDeath");
                break;
        }

        if(deathSound != null)
        {
            _audioSource.clip = deathSound;
            // Scheduled on the audio clock, so a delay of 0.5 starts the clip half a second after
            // this call whatever the frame rate.
            _audioSource.PlayScheduled(AudioSettings.dspTime + pSoundDelay);
        }
    }

    public void LightOn()
    {
        if (!isActiveAndEnabled)
            return;
 
        _animator.Play("LightOn");
    }

    public void LightOff()
    {
        if (!isActiveAndEnabled)
            return;

        _animator.Play("LightOff");
    }

    public void FullCup()
    {
        if (!isActiveAndEnabled)
            return;

        _animator.Play("FullCup");
    }

    public void HalfCup()
    {
        if (!isActiveAndEnabled)
            return;

        _animator.Play("HalfCup");
    }

    public void Score(int score)
    {
        // Unlike the pose methods, this runs even while the portrait is inactive, and it activates
        // the score child.
        _score.SetActive(true);
        _scoreText.text = score.ToString();
    }
}
