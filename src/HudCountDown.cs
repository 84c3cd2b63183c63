/*
 * Singleton HUD element that plays the countdown and bonus animations, plays its one-shot sounds
 * on request and reveals the sibling timer.
 */
using UnityEngine;

public class HudCountDown : PeldariaBehaviour
{
	private static HudCountDown _instance;
	public static HudCountDown instance { get { return _instance; } }

	public AudioClip countSound;
	public AudioClip goSound;
	public AudioClip pingouinSound;

	private Animator _animator;
	private AudioSource _audioSource;

	protected override void Awake()
	{
		base.Awake();

		// The latest instance to wake becomes the global one; OnDestroy clears it again.
		_instance = this;

		_animator = GetComponent<Animator>();
		_audioSource = GetComponent<AudioSource>();
	}

	protected override void OnStart()
	{
		RectTransform rectTransform = GetComponent<RectTransform>();
		if (GameManager.instance.playMode == PlayMode.COOP)
		{
			// Coop uses the same x offset that HudTimer uses outside time attack; every other mode
			// centres it.
			rectTransform.localPosition = new Vector3(-131, rectTransform.localPosition.y, 0);
		}
		else
		{
			rectTransform.localPosition = new Vector3(0, rectTransform.localPosition.y, 0);
		}
	}

	protected override void OnDestroy()
	{
		_instance = null;
		base.OnDestroy();
	}
	
	public void Count()
	{
		_animator.Play("CountDown");
	}

	public void Bonus()
	{
		_animator.Play("Bonus");
	}

	public void PlayPingouinSound()
	{
		_audioSource.PlayOneShot(pingouinSound);
	}

	public void PlayCountSound()
	{
		_audioSource.PlayOneShot(countSound);
	}

	public void PlayGoSound()
	{
		_audioSource.PlayOneShot(goSound);
	}

	public void ShowTimer()
	{
		// Looks up the sibling named Timer, which shows itself only in coop and time attack.
		GetSiblingComponent<HudTimer>("Timer").Show();
	}
}
