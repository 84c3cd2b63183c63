/*
 * Singleton that, once started, shows the HUD canvas with the coop HUD active in coop and the
 * versus HUD active in every other play mode.
 */
using UnityEngine;

public class HudManager : PeldariaBehaviour
{
	private static HudManager msInstance;
	public static HudManager instance { get { return msInstance; } }

	private GameObject _canvas;

	private GameObject _coopHud;
	private GameObject _versusHud;

	protected override void Awake()
	{
		base.Awake();

		msInstance = this;

		_canvas = GetChild("HudCanvas");

		_coopHud = GetChild("HudCanvas/CoopHud");
		_versusHud = GetChild("HudCanvas/VersusHud");
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		msInstance = null; 
	}

	protected override void OnStart() 
	{
		if (GameManager.instance.playMode == PlayMode.COOP)
		{
			_coopHud.SetActive(true);
			_versusHud.SetActive(false);
		}
		else
		{
			_coopHud.SetActive(false);
			_versusHud.SetActive(true);
		}

		_canvas.SetActive(true);
	}
}
