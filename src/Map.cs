/*
 * Runs the world-map scene: six regional paths of MapDot markers leading from a tutorial point,
 * two pairs of character transforms standing on them, and a small state machine that walks the
 * party onward and then loads the chosen level. OnStart reads the game index, the saved progress
 * and the static start position to decide which dots are shown or greyed and where each character
 * stands. Kick then enters AppearState, and Update steps the machine each frame through Appear,
 * Select, optionally Delay, and Go. MoveAlongPath coroutines raise per-character moving flags that
 * SelectState polls before accepting more input. In level-selection mode LateUpdate builds a
 * localized helper line from the current players' button names.
 */
using System.Text;
using UnityEngine;
using TMPro;

public class Map : Register, IRoot, ITranslatable, IListener
{
	/// <summary>
	/// When set, OnStart unlocks all six regions and turns on level selection instead of reading
	/// the save.
	/// </summary>
	public bool hack;
	/// <summary>
	/// Seconds RevealAll waits between revealing consecutive dots.
	/// </summary>
	[Space] public float dotRevealTime;
	/// <summary>
	/// Distance per second a character covers in MoveAlongPath, before the per-frame ratio is
	/// applied.
	/// </summary>
	public float characterVelocity;
	/// <summary>
	/// Seconds DelayState waits before entering GoState.
	/// </summary>
	public float goDelay;
	/// <summary>
	/// Seconds GoState waits after its sound and Go call before loading the level.
	/// </summary>
	public float goTime;
	/// <summary>
	/// Delay, in seconds, before the second pair starts walking to a newly unlocked region in
	/// AppearState.OnExit.
	/// </summary>
	public float scareTime;
	[Space] public MapDot tutoPoint;
	/// <summary>
	/// Each array is walked in order and its last element is the region's stop point; ReversePath,
	/// LastPathPosition and the greying code all index that last element.
	/// </summary>
	public MapDot[] swampPaht;
	public MapDot[] castlePaht;
	public MapDot[] pyramidPaht;
	public MapDot[] icePaht;
	public MapDot[] forestPaht;
	public MapDot[] towerPaht;
	[Space] public AudioClip intro;
	public AudioClip loop;
	public AudioClip moveSound;
	public AudioClip tutoSound;
	public AudioClip swampSound;
	public AudioClip castleSound;
	public AudioClip pyramidSound;
	public AudioClip iceSound;
	public AudioClip forestSound;
	public AudioClip towerSound;
	/// <summary>
	/// Offset given to the one remaining character of a pair when its partner's player is absent,
	/// replacing that character's own offset.
	/// </summary>
	[Space] public Vector2 baseOffset;
	[Space] public Transform praline;
	public Vector2 pralineOffset;
	[Space] public Transform vanille;
	public Vector2 vanilleOffset;
	[Space] public Transform anis;
	public Vector2 anisOffset;
	[Space] public Transform reglisse;
	public Vector2 reglisseOffset;

	/// <summary>
	/// Static, so it outlives this component; it holds the position the party stood on when it
	/// first left this map and is cleared only when the map opens in selection mode at index 7.
	/// </summary>
	static int? msStartPosition;

	Animator mAnimator;
	AudioSource mAudioSource;
	Canvas mCanvas;
	TextMeshProUGUI mHelperText;

	StateMachine mStateMachine;
	AppearState mAppearState;
	SelectState mSelectState;
	DelayState mDelayState;
	GoState mGoState;

	int mRevealHash;
	/// <summary>
	/// Region the first pair stands on: 0 is tutoPoint, 1 to 6 the end of swampPaht to towerPaht.
	/// </summary>
	int mPosition;
	/// <summary>
	/// Number of regions unlocked; SelectState lets the player move right only while mPosition is
	/// below it.
	/// </summary>
	int mAdvance;

	/// <summary>
	/// Button names last written into the helper text, compared each LateUpdate to detect a
	/// rebinding or a controller change.
	/// </summary>
	ButtonName mKeyboardLeftButtonName;
	ButtonName mKeyboardRightButtonName;
	ButtonName mKeyboardSubmitButtonName;
	ButtonName mGamepadLeftButtonName;
	ButtonName mGamepadRightButtonName;
	ButtonName mGamepadSubmitButtonName;

	/// <summary>
	/// Set for the whole run of a MoveAlongPath coroutine, including its start delay;
	/// SelectState.Step waits until all four are false.
	/// </summary>
	bool mPralineMoving;
	bool mVanilleMoving;
	bool mAnisMoving;
	bool mReglisseMoving;
	/// <summary>
	/// True once the helper text matches the cached button names; cleared by a binding change or by
	/// Translate.
	/// </summary>
	bool mHelperDone;

	/// <summary>
	/// Builds the four state objects once; they keep references back to this Map and are reused on
	/// every transition.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		mAnimator = GetComponent<Animator>();
		mAudioSource = GetComponent<AudioSource>();
		mCanvas = GetChildComponent<Canvas>("Canvas");
		mHelperText = GetChildComponent<TextMeshProUGUI>("Canvas/Helper/Text");

		// Points the canvas at the shared UI camera so the helper text renders in camera space.
		mCanvas.worldCamera = CanvasManager.instance.camera;

		mStateMachine = new StateMachine();
		mAppearState = new AppearState(this);
		mSelectState = new SelectState(this);
		mDelayState = new DelayState(this);
		mGoState = new GoState(this);

		mRevealHash = Animator.StringToHash("Reveal");

		mKeyboardLeftButtonName = ButtonName.Unknown;
		mKeyboardRightButtonName = ButtonName.Unknown;
		mKeyboardSubmitButtonName = ButtonName.Unknown;
		mGamepadLeftButtonName = ButtonName.Unknown;
		mGamepadRightButtonName = ButtonName.Unknown;
		mGamepadSubmitButtonName = ButtonName.Unknown;
	}

	/// <summary>
	/// Maps the current level index to the region the party has reached: above 61 gives 5, above 50
	/// gives 4, above 39 gives 3, above 28 gives 2, above 17 gives 1; for example index 45 gives 3
	/// and index 12 gives 0.
	/// </summary>
	int ComputePosition()
	{
		if (GameManager.instance.currentIndex > 61)
		{
			return 5;
		}
		else if (GameManager.instance.currentIndex > 50)
		{
			return 4;
		}
		else if (GameManager.instance.currentIndex > 39)
		{
			return 3;
		}
		else if (GameManager.instance.currentIndex > 28)
		{
			return 2;
		}
		else if (GameManager.instance.currentIndex > 17)
		{
			return 1;
		}
		else if (GameManager.instance.allowLevelSelection && GameManager.instance.currentIndex == 7)
		{
			return 1;
		}

		return 0;
	}

	/// <summary>
	/// World position of a path's final dot shifted by a character's offset.
	/// </summary>
	Vector3 LastPathPosition(MapDot[] path, Vector2 offset)
	{
		return path[path.Length - 1].transform.position + (Vector3)offset;
	}

	/// <summary>
	/// Path that leads into region mPosition; position 0 has no incoming path and yields null.
	/// </summary>
	MapDot[] PathFromPosition()
	{
		switch (mPosition)
		{
		case 1: return swampPaht;
		case 2: return castlePaht;
		case 3: return pyramidPaht;
		case 4: return icePaht;
		case 5: return forestPaht;
		case 6: return towerPaht;
		}
		return null;
	}

	/// <summary>
	/// Copies the dots' transforms in their stored order for MoveAlongPath.
	/// </summary>
	Transform[] ForwardPath(MapDot[] dots)
	{
		var p = new Transform[dots.Length];
		for (int i = 0; i < dots.Length; i++)
		{
			p[i] = dots[i].transform;
		}
		return p;
	}

	/// <summary>
	/// Walks a region's path back to the previous stop: with dots d0..d3, the result is d2, d1, d0
	/// and then the previous region's last dot, or tutoPoint for the swamp, so the final entry is
	/// the stop being returned to rather than d3.
	/// </summary>
	Transform[] ReversePath(MapDot[] dots)
	{
		var p = new Transform[dots.Length];
		for (int i = 0; i < dots.Length - 1; i++)
		{
			p[i] = dots[dots.Length - (i + 2)].transform;
		}
		if (dots == swampPaht)
		{
			p[p.Length - 1] = tutoPoint.transform;
		}
		else if (dots == castlePaht)
		{
			p[p.Length - 1] = swampPaht[swampPaht.Length - 1].transform;
		}
		else if (dots == pyramidPaht)
		{
			p[p.Length - 1] = castlePaht[castlePaht.Length - 1].transform;
		}
		else if (dots == icePaht)
		{
			p[p.Length - 1] = pyramidPaht[pyramidPaht.Length - 1].transform;
		}
		else if (dots == forestPaht)
		{
			p[p.Length - 1] = icePaht[icePaht.Length - 1].transform;
		}
		else if (dots == towerPaht)
		{
			p[p.Length - 1] = forestPaht[forestPaht.Length - 1].transform;
		}
		return p;
	}

	/// <summary>
	/// Turns off the 2D gradient and light renderers and hides the HUD for the map scene.
	/// </summary>
	public void PreKick()
	{
		Gradient2DRenderer.enable = false;
		Light2DRenderer.enable = false;
		HudManager.instance.gameObject.SetActive(false);
	}

	/// <summary>
	/// Resets the moving and helper flags, then lays out dot visibility and character positions
	/// from mPosition, mAdvance and msStartPosition; Kick relies on mAdvance having been set here.
	/// </summary>
	protected override void OnStart()
	{
		base.OnStart();

		mPralineMoving = false;
		mVanilleMoving = false;
		mAnisMoving = false;
		mReglisseMoving = false;
		mHelperDone = false;

		TimeManager.instance.locked = false;

		// Entering selection mode at index 7 forgets the old start so no region counts as already
		// passed.
		if (GameManager.instance.allowLevelSelection && GameManager.instance.currentIndex == 7)
		{
			msStartPosition = null;
		}

		if (loop != null && GameManager.instance.allowLevelSelection && GameManager.instance.currentIndex == 7)
		{
			MusicManager.instance.Play(intro, loop, 0f);
		}

		// With no player on character 1, praline and anis are hidden and their partners take
		// baseOffset so each pair's survivor stands on the dot's base point.
		if (GameManager.instance.GetPlayerUsingCharacter(1) == null)
		{
			praline.gameObject.SetActive(false);
			anis.gameObject.SetActive(false);
			vanilleOffset = baseOffset;
			reglisseOffset = baseOffset;
		}

		if (GameManager.instance.GetPlayerUsingCharacter(2) == null)
		{
			vanille.gameObject.SetActive(false);
			reglisse.gameObject.SetActive(false);
			pralineOffset = baseOffset;
			anisOffset = baseOffset;
		}

		mPosition = ComputePosition();

		if (hack)
		{
			mAdvance = 6;
			GameManager.instance.allowLevelSelection = true;
		}
		else
		{
			// Progress comes from the save when it is loaded, otherwise from the current position.
			mAdvance = SaveManager.IsInitialized ? SaveManager.Save : mPosition;
		}

		mAnimator.SetInteger("Advance", mAdvance);

		// Greying rule repeated below for each region k from 1 to 6: its path except the last dot
		// is greyed once msStartPosition is at least k, and its last dot only once msStartPosition
		// exceeds k; with msStartPosition 2, tutoPoint and all of swampPaht are grey, castlePaht
		// is grey except its end, and later unlocked regions are shown fully.
		if ((msStartPosition != null && msStartPosition.Value > 0) || GameManager.instance.allowLevelSelection)
		{
			tutoPoint.Gris();
		}
		else
		{
			tutoPoint.Show();
		}

		// Each unlocked region's animator layer, numbered from 0 for the swamp, is put straight
		// into Idle.
		if (mAdvance > 0)
		{
			mAnimator.Play("Idle", 0);
			if ((msStartPosition != null && msStartPosition.Value > 0) || GameManager.instance.allowLevelSelection)
			{
				// For the swamp only, selection mode alone is enough to grey the path.
				GrisAll(swampPaht);
				if (msStartPosition != null && msStartPosition.Value > 1)
				{
					swampPaht[swampPaht.Length - 1].Gris();
				}
				else
				{
					swampPaht[swampPaht.Length - 1].Show();
				}
			}
			else
			{
				ShowAll(swampPaht);
			}
		}

		if (mAdvance > 1)
		{
			mAnimator.Play("Idle", 1);
			if (msStartPosition != null && msStartPosition.Value > 1)
			{
				GrisAll(castlePaht);
				if (msStartPosition != null && msStartPosition.Value > 2)
				{
					castlePaht[castlePaht.Length - 1].Gris();
				}
				else
				{
					castlePaht[castlePaht.Length - 1].Show();
				}
			}
			else
			{
				ShowAll(castlePaht);
			}
		}

		if (mAdvance > 2)
		{
			mAnimator.Play("Idle", 2);
			if (msStartPosition != null && msStartPosition.Value > 2)
			{
				GrisAll(pyramidPaht);
				if (msStartPosition != null && msStartPosition.Value > 3)
				{
					pyramidPaht[pyramidPaht.Length - 1].Gris();
				}
				else
				{
					pyramidPaht[pyramidPaht.Length - 1].Show();
				}
			}
			else
			{
				ShowAll(pyramidPaht);
			}
		}

		if (mAdvance > 3)
		{
			mAnimator.Play("Idle", 3);
			if (msStartPosition != null && msStartPosition.Value > 3)
			{
				GrisAll(icePaht);
				if (msStartPosition != null && msStartPosition.Value > 4)
				{
					icePaht[icePaht.Length - 1].Gris();
				}
				else
				{
					icePaht[icePaht.Length - 1].Show();
				}
			}
			else
			{
				ShowAll(icePaht);
			}
		}

		if (mAdvance > 4)
		{
			mAnimator.Play("Idle", 4);
			if (msStartPosition != null && msStartPosition.Value > 4)
			{
				GrisAll(forestPaht);
				if (msStartPosition != null && msStartPosition.Value > 5)
				{
					forestPaht[forestPaht.Length - 1].Gris();
				}
				else
				{
					forestPaht[forestPaht.Length - 1].Show();
				}
			}
			else
			{
				ShowAll(forestPaht);
			}
		}

		if (mAdvance > 5)
		{
			mAnimator.Play("Idle", 5);
			if (msStartPosition != null && msStartPosition.Value > 5)
			{
				GrisAll(towerPaht);
				if (msStartPosition != null && msStartPosition.Value > 6)
				{
					towerPaht[towerPaht.Length - 1].Gris();
				}
				else
				{
					towerPaht[towerPaht.Length - 1].Show();
				}
			}
			else
			{
				ShowAll(towerPaht);
			}
		}

		// The second pair waits at the end of the region after the last unlocked one; mAdvance 0
		// puts them on the swamp end, and values of 5 or more put them on the tower end.
		if (mAdvance == 0)
		{
			anis.transform.position = LastPathPosition(swampPaht, anisOffset);
			reglisse.transform.position = LastPathPosition(swampPaht, reglisseOffset);
		}
		else if (mAdvance == 1)
		{
			anis.transform.position = LastPathPosition(castlePaht, anisOffset);
			reglisse.transform.position = LastPathPosition(castlePaht, reglisseOffset);
		}
		else if (mAdvance == 2)
		{
			anis.transform.position = LastPathPosition(pyramidPaht, anisOffset);
			reglisse.transform.position = LastPathPosition(pyramidPaht, reglisseOffset);
		}
		else if (mAdvance == 3)
		{
			anis.transform.position = LastPathPosition(icePaht, anisOffset);
			reglisse.transform.position = LastPathPosition(icePaht, reglisseOffset);
		}
		else if (mAdvance == 4)
		{
			anis.transform.position = LastPathPosition(forestPaht, anisOffset);
			reglisse.transform.position = LastPathPosition(forestPaht, reglisseOffset);
		}
		else if (mAdvance >= 5)
		{
			anis.transform.position = LastPathPosition(towerPaht, anisOffset);
			reglisse.transform.position = LastPathPosition(towerPaht, reglisseOffset);
		}

		// The first pair stands on the stop for mPosition, with tutoPoint used for 0.
		if (mPosition == 0)
		{
			praline.transform.position = tutoPoint.transform.position + (Vector3)pralineOffset;
			vanille.transform.position = tutoPoint.transform.position + (Vector3)vanilleOffset;
		}
		else if (mPosition == 1)
		{
			praline.transform.position = LastPathPosition(swampPaht, pralineOffset);
			vanille.transform.position = LastPathPosition(swampPaht, vanilleOffset);
		}
		else if (mPosition == 2)
		{
			praline.transform.position = LastPathPosition(castlePaht, pralineOffset);
			vanille.transform.position = LastPathPosition(castlePaht, vanilleOffset);
		}
		else if (mPosition == 3)
		{
			praline.transform.position = LastPathPosition(pyramidPaht, pralineOffset);
			vanille.transform.position = LastPathPosition(pyramidPaht, vanilleOffset);
		}
		else if (mPosition == 4)
		{
			praline.transform.position = LastPathPosition(icePaht, pralineOffset);
			vanille.transform.position = LastPathPosition(icePaht, vanilleOffset);
		}
		else if (mPosition == 5)
		{
			praline.transform.position = LastPathPosition(forestPaht, pralineOffset);
			vanille.transform.position = LastPathPosition(forestPaht, vanilleOffset);
		}
		else if (mPosition == 6)
		{
			praline.transform.position = LastPathPosition(towerPaht, pralineOffset);
			vanille.transform.position = LastPathPosition(towerPaht, vanilleOffset);
		}
	}

	/// <summary>
	/// Starts the state machine; AppearState.OnEnter compares against the mAdvance computed in
	/// OnStart.
	/// </summary>
	public void Kick()
	{
		mStateMachine.SetState(mAppearState);
	}

	void Update()
	{
		mStateMachine.Step();

		// The helper canvas is hidden whenever the game is paused.
		mCanvas.enabled = !TimeManager.instance.paused;
	}

	void LateUpdate()
	{
		// The helper text exists only in selection mode at index 7; in any other case the canvas
		// object is deactivated.
		if (!GameManager.instance.allowLevelSelection || GameManager.instance.currentIndex != 7)
		{
			mCanvas.gameObject.SetActive(false);
			return;
		}

		bool hasKeyboard = false;
		bool hasGamepad = false;
		int controller = 0;
		ButtonName keyboardLeftButtonName = ButtonName.Unknown;
		ButtonName keyboardRightButtonName = ButtonName.Unknown;
		ButtonName keyboardSubmitButtonName = ButtonName.Unknown;
		ButtonName gamepadLeftButtonName = ButtonName.Unknown;
		ButtonName gamepadRightButtonName = ButtonName.Unknown;
		ButtonName gamepadSubmitButtonName = ButtonName.Unknown;

		// Collects whether a keyboard player (controller 0) is present and takes the first gamepad
		// player found; later gamepads are ignored.
		GameManager.PlayerEnumerator it = GameManager.instance.GetPlayers();
		while (it.MoveNext())
		{
			if (it.Current.controller == 0)
			{
				hasKeyboard = true;
			}
			else if (!hasGamepad)
			{
				hasGamepad = true;
				controller = it.Current.controller;
			}
		}

		if (hasGamepad)
		{
			gamepadRightButtonName = InputManager.instance.GetButtonName(controller, GameButton.RIGHT);
			gamepadLeftButtonName = InputManager.instance.GetButtonName(controller, GameButton.LEFT);
			gamepadSubmitButtonName = InputManager.instance.GetButtonName(controller, GameButton.SUBMIT);
		}

		if (hasKeyboard)
		{
			keyboardRightButtonName = InputManager.instance.GetButtonName(0, GameButton.RIGHT);
			keyboardLeftButtonName = InputManager.instance.GetButtonName(0, GameButton.LEFT);
			keyboardSubmitButtonName = InputManager.instance.GetButtonName(0, GameButton.SUBMIT);
		}

		// A change in any displayed binding, for a device still present, forces the text to be
		// rebuilt.
		if (hasGamepad)
		{
			if (gamepadRightButtonName != mGamepadRightButtonName
			 || gamepadLeftButtonName != mGamepadLeftButtonName
			 || gamepadSubmitButtonName != mGamepadSubmitButtonName)
			{
				mHelperDone = false;
			}
		}

		if (hasKeyboard)
		{
			if (keyboardRightButtonName != mKeyboardRightButtonName
			 || keyboardLeftButtonName != mKeyboardLeftButtonName
			 || keyboardSubmitButtonName != mKeyboardSubmitButtonName)
			{
				mHelperDone = false;
			}
		}

		if (mHelperDone)
		{
			return;
		}

		// Caching the new names here means the text is rebuilt at most once per change instead of
		// every frame.
		mHelperDone = true;

		mKeyboardLeftButtonName = keyboardLeftButtonName;
		mKeyboardRightButtonName = keyboardRightButtonName;
		mKeyboardSubmitButtonName = keyboardSubmitButtonName;
		mGamepadLeftButtonName = gamepadLeftButtonName;
		mGamepadRightButtonName = gamepadRightButtonName;
		mGamepadSubmitButtonName = gamepadSubmitButtonName;

		// Produces, for example with both devices, "padLeft kbLeft / padRight kbRight MOVE
		// padSubmit kbSubmit VALIDATE", with each label run through InputDisplay and the words
		// translated.
		var sb = new StringBuilder(256);

		if (hasGamepad)
		{
			sb.Append(InputDisplay.GetInputText(gamepadLeftButtonName));
		}
		if (hasKeyboard)
		{
			if (hasGamepad)
			{
				sb.Append(" ");
			}
			sb.Append(InputDisplay.GetInputText(keyboardLeftButtonName));
		}
		sb.Append(" / ");
		if (hasGamepad)
		{
			sb.Append(InputDisplay.GetInputText(gamepadRightButtonName));
		}
		if (hasKeyboard)
		{
			if (hasGamepad)
			{
				sb.Append(" ");
			}
			sb.Append(InputDisplay.GetInputText(keyboardRightButtonName));
		}
		sb.Append(" ");
		sb.Append(Translator.GetTranslation(FNV.Hash("HELP_MOVE"), "!!!HELP_MOVE!!!"));

		sb.Append("     ");

		if (hasGamepad)
		{
			sb.Append(InputDisplay.GetInputText(gamepadSubmitButtonName));
		}
		if (hasKeyboard)
		{
			if (hasGamepad)
			{
				sb.Append(" ");
			}
			sb.Append(InputDisplay.GetInputText(keyboardSubmitButtonName));
		}
		sb.Append(" ");
		sb.Append(Translator.GetTranslation(FNV.Hash("HELP_VALIDATE"), "!!!HELP_VALIDATE!!!"));

		// The font is reapplied each rebuild so a language change also switches glyph sets.
		mHelperText.font = Translator.font;
		mHelperText.text = sb.ToString();
	}

	/// <summary>
	/// Clearing the flag makes the next LateUpdate rebuild the helper text in the new language.
	/// </summary>
	public void Translate()
	{
		mHelperDone = false;
	}

	public void Halt()
	{
	}

	void ShowAll(MapDot[] dots)
	{
		foreach (var d in dots)
		{
			d.Show();
		}
	}

	/// <summary>
	/// Greys every dot except the last, which is the region's stop and is handled separately by the
	/// callers.
	/// </summary>
	void GrisAll(MapDot[] dots)
	{
		for (int i = 0; i < dots.Length - 1; i++)
		{
			dots[i].Gris();
		}
	}

	/// <summary>
	/// Reveals dots one by one, each followed by frame-time waits adding up to at least
	/// dotRevealTime, holding the animator's Busy flag for the whole sequence.
	/// </summary>
	System.Collections.IEnumerator RevealAll(MapDot[] dots)
	{
		mAnimator.SetBool("Busy", true);
		foreach (var d in dots)
		{
			d.Reveal();
			float wait = 0f;
			while (wait < dotRevealTime)
			{
				wait += Time.deltaTime;
				yield return null;
			}
		}
		mAnimator.SetBool("Busy", false);
	}

	public void ShowSwampPath()
	{
		ShowAll(swampPaht);
	}

	public void RevealSwampPath()
	{
		StartCoroutine(RevealAll(swampPaht));
	}

	public void ShowCastlePath()
	{
		ShowAll(castlePaht);
	}

	public void RevealCastlePath()
	{
		StartCoroutine(RevealAll(castlePaht));
	}

	public void ShowPyramidPath()
	{
		ShowAll(pyramidPaht);
	}

	public void RevealPyramidPath()
	{
		StartCoroutine(RevealAll(pyramidPaht));
	}

	public void ShowIcePath()
	{
		ShowAll(icePaht);
	}

	public void RevealIcePath()
	{
		StartCoroutine(RevealAll(icePaht));
	}

	public void ShowForestPath()
	{
		ShowAll(forestPaht);
	}

	public void RevealForestPath()
	{
		StartCoroutine(RevealAll(forestPaht));
	}

	public void ShowTowerPath()
	{
		ShowAll(towerPaht);
	}

	public void RevealTowerPath()
	{
		StartCoroutine(RevealAll(towerPaht));
	}

	/// <summary>
	/// Walks a character through each path transform plus its offset at characterVelocity, mirrored
	/// horizontally when reverse is true, and raises that character's moving flag from before the
	/// delay until arrival.
	/// </summary>
	System.Collections.IEnumerator MoveAlongPath(Transform character, Vector2 offset, Transform[] path, float delay, bool reverse)
	{
		if (character == praline)
		{
			mPralineMoving = true;
		}
		if (character == vanille)
		{
			mVanilleMoving = true;
		}
		if (character == reglisse)
		{
			mReglisseMoving = true;
		}
		if (character == anis)
		{
			mAnisMoving = true;
		}

		// Counts the delay down in frame time, so the walk starts on the first frame after it
		// reaches zero or below.
		while (delay > 0)
		{
			delay -= Time.deltaTime;
			yield return null;
		}

		if (character == reglisse)
		{
			mAnimator.SetBool("ReglisseWalk", true);
		}
		if (character == anis)
		{
			mAnimator.SetBool("AnisWalk", true);
		}

		// A scale of -1 on x faces the sprite the other way for backward moves; it is reset to 1
		// on arrival.
		if (reverse)
		{
			character.localScale = new Vector3(-1, 1, 1);
		}
		else
		{
			character.localScale = new Vector3(1, 1, 1);
		}

		// ratio scales the next step; it is 1 during a segment, and on reaching a dot it becomes 1
		// minus the step's own ratio, so after a full-speed arrival it is 0 and the next segment's
		// first frame adds no distance.
		float ratio = 1f;

		foreach (var dot in path)
		{
			var origin = character.position;
			var target = dot.position + (Vector3)offset;
			var move = target - origin;
			float dist = move.magnitude;
			var direction = move / dist;
			float done = 0f;
			while (true)
			{
				float inc = characterVelocity * Time.deltaTime * ratio;
				// done is capped at dist, so the arrival test below fires on the step that would
				// overshoot.
				done = Mathf.Min(done + inc, dist);
				var next = origin + direction * done;
				if (Mathf.Approximately(done, dist))
				{
					ratio = 1f - Mathf.Clamp01(inc / (characterVelocity * Time.deltaTime));
					break;
				}
				character.position = next;
				ratio = 1f;
				yield return null;
			}
		}

		// Snaps exactly onto the final dot plus offset, whatever the stepping left.
		character.position = path[path.Length - 1].position + (Vector3)offset;
		character.localScale = new Vector3(1, 1, 1);

		if (character == reglisse)
		{
			mAnimator.SetBool("ReglisseWalk", false);
		}
		if (character == anis)
		{
			mAnimator.SetBool("AnisWalk", false);
		}

		if (character == praline)
		{
			mPralineMoving = false;
		}
		if (character == vanille)
		{
			mVanilleMoving = false;
		}
		if (character == reglisse)
		{
			mReglisseMoving = false;
		}
		if (character == anis)
		{
			mAnisMoving = false;
		}
	}

	/// <summary>
	/// Explicit IRoot members return this component's own GameObject and Transform.
	/// </summary>
	GameObject IRoot.gameObject
	{
		get { return base.gameObject; }
	}

	Transform IRoot.transform
	{
		get { return base.transform; }
	}

	/// <summary>
	/// Raises and saves progress for the current level, waits for every region layer to leave its
	/// Reveal state, then moves to SelectState.
	/// </summary>
	class AppearState : StateMachine.State
	{
		Map self;
		bool first;
		bool increasedAdvance;

		public AppearState(Map s)
		{
			self = s;
		}

		public override void OnEnter()
		{
			int advance;

			// Advance is one more than ComputePosition for the same index: 1 up to 17, 2 above 17,
			// and so on up to 6 above 61; for example index 30 gives 3.
			if (GameManager.instance.currentIndex > 61)
			{
				advance = 6;
			}
			else if (GameManager.instance.currentIndex > 50)
			{
				advance = 5;
			}
			else if (GameManager.instance.currentIndex > 39)
			{
				advance = 4;
			}
			else if (GameManager.instance.currentIndex > 28)
			{
				advance = 3;
			}
			else if (GameManager.instance.currentIndex > 17)
			{
				advance = 2;
			}
			else
			{
				advance = 1;
			}

			// Progress only ever grows; a lower computed value leaves the save untouched.
			if (self.mAdvance < advance)
			{
				self.mAdvance = advance;
				SaveManager.Save = self.mAdvance;
				SaveManager.RequestSave();
				// Changing Advance lets the animator start the newly unlocked region's reveal,
				// which Step then waits on.
				self.mAnimator.SetInteger("Advance", self.mAdvance);
				increasedAdvance = true;
			}
			else
			{
				increasedAdvance = false;
			}

			first = true;
		}

		public override StateMachine.State Step()
		{
			// Skips one Step so the animator has an update to act on the new Advance before its
			// layers are polled.
			if (first)
			{
				first = false;
				return this;
			}

			// Layers 0 to 5 each belong to one region; any of them still in Reveal keeps this
			// state active.
			if (self.mAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == self.mRevealHash)
			{
				return this;
			}
			if (self.mAnimator.GetCurrentAnimatorStateInfo(1).shortNameHash == self.mRevealHash)
			{
				return this;
			}
			if (self.mAnimator.GetCurrentAnimatorStateInfo(2).shortNameHash == self.mRevealHash)
			{
				return this;
			}
			if (self.mAnimator.GetCurrentAnimatorStateInfo(3).shortNameHash == self.mRevealHash)
			{
				return this;
			}
			if (self.mAnimator.GetCurrentAnimatorStateInfo(4).shortNameHash == self.mRevealHash)
			{
				return this;
			}
			if (self.mAnimator.GetCurrentAnimatorStateInfo(5).shortNameHash == self.mRevealHash)
			{
				return this;
			}

			return self.mSelectState;
		}

		public override void OnExit()
		{
			// After a raise, the second pair walks the path leading to the region after the newly
			// unlocked one, starting after scareTime; with mAdvance 2 that is pyramidPaht, and
			// values outside 1 to 5 start no walk.
			if (increasedAdvance)
			{
				MapDot[] path = null;
				switch (self.mAdvance)
				{
				case 1: path = self.castlePaht; break;
				case 2: path = self.pyramidPaht; break;
				case 3: path = self.icePaht; break;
				case 4: path = self.forestPaht; break;
				case 5: path = self.towerPaht; break;
				}
				if (path != null)
				{
					self.StartCoroutine(self.MoveAlongPath(self.anis, self.anisOffset, self.ForwardPath(path), self.scareTime, false));
					self.StartCoroutine(self.MoveAlongPath(self.reglisse, self.reglisseOffset, self.ForwardPath(path), self.scareTime, false));
				}
			}
		}
	}

	/// <summary>
	/// Moves the first pair on after a finished level, or in selection mode lets the player step
	/// left and right between unlocked stops and confirm, greying what has been passed.
	/// </summary>
	class SelectState : StateMachine.State
	{
		Map self;
		bool _mustGrisPath;

		public SelectState(Map s)
		{
			self = s;
		}

		public override void OnEnter()
		{
			_mustGrisPath = false;

			// Outside selection mode the party always advances one region: mPosition 2 becomes 3
			// and both walk pyramidPaht, after the start position is recorded if none is stored
			// yet.
			if (!GameManager.instance.allowLevelSelection || GameManager.instance.currentIndex != 7)
			{
				if (msStartPosition == null)
				{
					msStartPosition = self.mPosition;
				}
				self.mPosition++;
				var path = self.PathFromPosition();
				self.StartCoroutine(self.MoveAlongPath(self.praline, self.pralineOffset, self.ForwardPath(path), 0, false));
				self.StartCoroutine(self.MoveAlongPath(self.vanille, self.vanilleOffset, self.ForwardPath(path), 0, false));
			}
		}

		public override StateMachine.State Step()
		{
			// Input and transitions wait while the game is not running and while any character is
			// still walking.
			if (!TimeManager.instance.gameRunning)
			{
				return this;
			}

			if (self.mPralineMoving || self.mVanilleMoving || self.mAnisMoving || self.mReglisseMoving)
			{
				return this;
			}

			// After a rightward step completes, greys the stop just left and the path just walked,
			// so greying waits until the walk has finished.
			if (_mustGrisPath)
			{
				_mustGrisPath = false;
				if (self.mPosition == 1)
				{
					self.tutoPoint.Gris();
					self.GrisAll(self.swampPaht);
				}
				if (self.mPosition == 2)
				{
					self.swampPaht[self.swampPaht.Length - 1].Gris();
					self.GrisAll(self.castlePaht);
				}
				if (self.mPosition == 3)
				{
					self.castlePaht[self.castlePaht.Length - 1].Gris();
					self.GrisAll(self.pyramidPaht);
				}
				if (self.mPosition == 4)
				{
					self.pyramidPaht[self.pyramidPaht.Length - 1].Gris();
					self.GrisAll(self.icePaht);
				}
				if (self.mPosition == 5)
				{
					self.icePaht[self.icePaht.Length - 1].Gris();
					self.GrisAll(self.forestPaht);
				}
				if (self.mPosition == 6)
				{
					self.forestPaht[self.forestPaht.Length - 1].Gris();
					self.GrisAll(self.towerPaht);
				}
			}
			else if (GameManager.instance.allowLevelSelection && GameManager.instance.currentIndex == 7)
			{
				// Confirm takes priority over movement in the same frame.
				if (InputManager.instance.AnyButtonWentDown(GameButton.SUBMIT) >= 0)
				{
					return self.mGoState;
				}
				else if (InputManager.instance.AnyAxisWentLeft(GameAxis.LEFT_X) >= 0 && self.mPosition > 0)
				{
					self.mAudioSource.clip = self.moveSound;
					self.mAudioSource.Play();
					// The path is taken before the decrement, so the reverse walk follows the path
					// into the region being left; the path ahead is shown again because it is no
					// longer behind the party.
					var path = self.PathFromPosition();
					self.mPosition--;
					if (self.mPosition == 0)
					{
						self.tutoPoint.Show();
						self.ShowAll(self.swampPaht);
					}
					if (self.mPosition == 1)
					{
						self.swampPaht[self.swampPaht.Length - 1].Show();
						self.ShowAll(self.castlePaht);
					}
					if (self.mPosition == 2)
					{
						self.castlePaht[self.castlePaht.Length - 1].Show();
						self.ShowAll(self.pyramidPaht);
					}
					if (self.mPosition == 3)
					{
						self.pyramidPaht[self.pyramidPaht.Length - 1].Show();
						self.ShowAll(self.icePaht);
					}
					if (self.mPosition == 4)
					{
						self.icePaht[self.icePaht.Length - 1].Show();
						self.ShowAll(self.forestPaht);
					}
					if (self.mPosition == 5)
					{
						self.forestPaht[self.forestPaht.Length - 1].Show();
						self.ShowAll(self.towerPaht);
					}
					self.StartCoroutine(self.MoveAlongPath(self.praline, self.pralineOffset, self.ReversePath(path), 0, true));
					self.StartCoroutine(self.MoveAlongPath(self.vanille, self.vanilleOffset, self.ReversePath(path), 0, true));
				}
				else if (InputManager.instance.AnyAxisWentRight(GameAxis.LEFT_X) >= 0)
				{
					// Moving right is limited to unlocked regions, so mPosition never exceeds
					// mAdvance here.
					if (self.mPosition < self.mAdvance)
					{
						_mustGrisPath = true;
						self.mAudioSource.clip = self.moveSound;
						self.mAudioSource.Play();
						self.mPosition++;
						var path = self.PathFromPosition();
						self.StartCoroutine(self.MoveAlongPath(self.praline, self.pralineOffset, self.ForwardPath(path), 0, false));
						self.StartCoroutine(self.MoveAlongPath(self.vanille, self.vanilleOffset, self.ForwardPath(path), 0, false));
					}
				}
			}
			else
			{
				// Outside selection mode the walk is followed by DelayState; Fight is set only
				// when the first pair stands still on the tower.
				self.mAnimator.SetBool("Fight", self.mPosition == 6 && !self.mPralineMoving && !self.mVanilleMoving);
				return self.mDelayState;
			}

			self.mAnimator.SetBool("Fight", self.mPosition == 6 && !self.mPralineMoving && !self.mVanilleMoving);
			return this;
		}
	}

	/// <summary>
	/// Waits goDelay seconds, measured from entry with Time.time, then hands over to GoState.
	/// </summary>
	class DelayState : StateMachine.State
	{
		Map self;
		float _endTime;

		public DelayState(Map s)
		{
			self = s;
		}

		public override void OnEnter()
		{
			_endTime = Time.time + self.goDelay;
		}

		public override StateMachine.State Step()
		{
			if (Time.time < _endTime)
			{
				return this;
			}

			return self.mGoState;
		}
	}

	/// <summary>
	/// Plays the chosen region's sound, triggers Go on the animator and on the destination dot, and
	/// after goTime leaves selection mode and loads that region's first level.
	/// </summary>
	class GoState : StateMachine.State
	{
		Map self;
		float _endTime;

		public GoState(Map s)
		{
			self = s;
		}

		public override void OnEnter()
		{
			// Records the departure position if SelectState has not already done so, which is the
			// case when it comes from a selection-mode confirm.
			if (msStartPosition == null)
			{
				msStartPosition = self.mPosition;
			}
			_endTime = Time.time + self.goTime;
			self.mAnimator.SetTrigger("Go");
			MusicManager.instance.Stop(1f);
			switch (self.mPosition)
			{
			case 0:
				self.mAudioSource.clip = self.tutoSound;
				break;
			case 1:
				self.mAudioSource.clip = self.swampSound;
				break;
			case 2:
				self.mAudioSource.clip = self.castleSound;
				break;
			case 3:
				self.mAudioSource.clip = self.pyramidSound;
				break;
			case 4:
				self.mAudioSource.clip = self.iceSound;
				break;
			case 5:
				self.mAudioSource.clip = self.forestSound;
				break;
			case 6:
				self.mAudioSource.clip = self.towerSound;
				break;
			}
			self.mAudioSource.Play();
			if (self.mPosition == 0)
			{
				self.tutoPoint.Go();
			}
			else if (self.mPosition == 1)
			{
				self.swampPaht[self.swampPaht.Length - 1].Go();
			}
			else if (self.mPosition == 2)
			{
				self.castlePaht[self.castlePaht.Length - 1].Go();
			}
			else if (self.mPosition == 3)
			{
				self.pyramidPaht[self.pyramidPaht.Length - 1].Go();
			}
			else if (self.mPosition == 4)
			{
				self.icePaht[self.icePaht.Length - 1].Go();
			}
			else if (self.mPosition == 5)
			{
				self.forestPaht[self.forestPaht.Length - 1].Go();
			}
			else if (self.mPosition == 6)
			{
				self.towerPaht[self.towerPaht.Length - 1].Go();
			}
		}

		public override StateMachine.State Step()
		{
			if (Time.time < _endTime)
			{
				return this;
			}

			// Selection mode ends before loading, so the next map visit walks the party onward
			// instead of offering a choice; positions 0 to 6 load levels 0, 8, 19, 30, 41, 52 and
			// 63.
			GameManager.instance.allowLevelSelection = false;
			if (self.mPosition == 0)
			{
				GameManager.instance.GoToLevel(0);
			}
			else if (self.mPosition == 1)
			{
				GameManager.instance.GoToLevel(8);
			}
			else if (self.mPosition == 2)
			{
				GameManager.instance.GoToLevel(19);
			}
			else if (self.mPosition == 3)
			{
				GameManager.instance.GoToLevel(30);
			}
			else if (self.mPosition == 4)
			{
				GameManager.instance.GoToLevel(41);
			}
			else if (self.mPosition == 5)
			{
				GameManager.instance.GoToLevel(52);
			}
			else if (self.mPosition == 6)
			{
				GameManager.instance.GoToLevel(63);
			}
			return null;
		}
	}
}
