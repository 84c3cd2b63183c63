/*
 * Runs the versus setup menu. It fills the selectors, restores their last choices from
 * PlayerPrefs, and on start writes the mode, duration or life count, enemy spawning and super
 * power choice into GameManager before opening character selection. One parameter selector serves
 * both play modes, so _currentPlayMode records which list it shows and which PlayerPrefs key its
 * index belongs to. Preferences are saved both when the menu is disabled and when the game starts.
 */
using UnityEngine;

public class VersusMenu : PeldariaBehaviour
{
	// Menu

	private SubMenu menu;

	// Selecteurs

	private Selector playModeSelector;
	private Selector parameterSelector;
	private Selector superPowerSelector;
	private Selector enemySelector;

	private string[] _playTimeList;
	private string[] _nbLifeList;

	/// <summary>
	/// Play mode currently shown by the parameter selector: 0 is time attack and 1 is death match,
	/// matching the order of the play mode list.
	/// </summary>
	private int _currentPlayMode;

	#region Init

	protected override void Awake()
	{
		base.Awake();
		this.menu = this.GetComponent<SubMenu> ();

		this.playModeSelector = this.GetChildComponent<Selector>("PlayModeSelector");
		this.parameterSelector = this.GetChildComponent<Selector>("ParameterSelector");
		this.superPowerSelector = this.GetChildComponent<Selector>("SuperPowerSelector");
		this.enemySelector = this.GetChildComponent<Selector>("EnemySelector");

		this._playTimeList = new string[] {"30s", "60s", "90s" };
		this._nbLifeList = new string[]{ "1", "3", "5", "10"};
	}

	protected override void OnStart()
	{
		base.OnStart ();

		string[] playModeStringList = new string[]{ Translator.GetTranslation (FNV.Hash ("VERSUS_TIME_ATTACK")), Translator.GetTranslation (FNV.Hash ("VERSUS_DEATH_MATCH"))};
		this.playModeSelector.list = playModeStringList;

		string[] yes_no_strings = new string[]{ Translator.GetTranslation (FNV.Hash ("BUTTON_YES")), Translator.GetTranslation (FNV.Hash ("BUTTON_NO"))};
		this.superPowerSelector.list = yes_no_strings;
		// Both yes/no selectors share one list, where index 0 means yes and index 1 means no;
		// OnStartButtonClicked relies on this order.
		this.enemySelector.list = yes_no_strings;

		// Chargement des preferences

		playModeSelector.index = PlayerPrefs.GetInt ("VersusPlayMode", 0);
		superPowerSelector.index = PlayerPrefs.GetInt ("VersusSuperPower", 0);
		enemySelector.index = PlayerPrefs.GetInt ("VersusEnemySpawn", 0);

		_currentPlayMode = playModeSelector.index;
		// _currentPlayMode must be set before this call, because it decides which list and which
		// saved index the parameter selector loads.
		this.UpdateParameterSelector();
	}

	private void OnDisable()
	{
		// Sauvegarde des preferences

		PlayerPrefs.SetInt ("VersusPlayMode", playModeSelector.index);
		PlayerPrefs.SetInt ("VersusSuperPower", superPowerSelector.index);
		PlayerPrefs.SetInt ("VersusEnemySpawn", enemySelector.index);
		this.SaveParameter ();
	}

	private void UpdateParameterSelector()
	{
		switch (this._currentPlayMode) 
		{
		case 0:
			this.parameterSelector.list = this._playTimeList;
			this.parameterSelector.index = PlayerPrefs.GetInt ("VersusPlayTime", 0);
			this.parameterSelector.titleKey = "VERSUS_PLAY_TIME";
			break;
		case 1:
			this.parameterSelector.list = this._nbLifeList;
			this.parameterSelector.index = PlayerPrefs.GetInt ("VersusNbLife", 0);
			this.parameterSelector.titleKey = "VERSUS_NB_LIFE";
			break;
		}
	}

	private void SaveParameter()
	{
		// The index is saved under the key of the mode the selector currently shows, not under the
		// mode the player has just picked.
		switch (this._currentPlayMode) 
		{
		case 0:
			PlayerPrefs.SetInt ("VersusPlayTime", parameterSelector.index);
			break;
		case 1:
			PlayerPrefs.SetInt ("VersusNbLife", parameterSelector.index);
			break;
		}
	}

	#endregion

	#region Interface utilisateur

	public void OnPlayModeSelectorChanged()
	{
		// Saving before updating _currentPlayMode stores the old mode's value under its own key.
		// For example, leaving time attack at index 2 writes VersusPlayTime 2, and only then is
		// the death match list loaded from VersusNbLife.
		this.SaveParameter ();
		this._currentPlayMode = this.playModeSelector.index;
		this.UpdateParameterSelector();
	}

	public void OnStartButtonClicked()
	{
		// On enregistre les reglages

		PlayerPrefs.SetInt ("VersusPlayMode", playModeSelector.index);
		PlayerPrefs.SetInt ("VersusSuperPower", superPowerSelector.index);
		PlayerPrefs.SetInt ("VersusEnemySpawn", enemySelector.index);
		this.SaveParameter ();

		// On fixe les parametres de la partie
		switch (this.playModeSelector.index) 
		{
		case 0: // Time attack
			GameManager.instance.playMode = PlayMode.TIME_ATTACK;
			// Time attack gives no extra lives; death match, below, leaves playDuration unchanged.
			GameManager.instance.initialNbLife = 0;
			switch (this.parameterSelector.index)
			{
			case 0: // 30s
				GameManager.instance.playDuration = 30;
				break;
			case 1: // 60s
				GameManager.instance.playDuration = 60;
				break;
			case 2: // 90s
				GameManager.instance.playDuration = 90;
				break;
			}
			break;
		case 1: // Death match
			GameManager.instance.playMode = PlayMode.DEATH_MATCH;
			switch (this.parameterSelector.index)
			{
			case 0: // 1 vie
				// initialNbLife holds one less than the lives shown, so choosing 3 lives stores 2
				// and choosing 10 lives stores 9.
				GameManager.instance.initialNbLife = 0;
				break;
			case 1: // 3 vies
				GameManager.instance.initialNbLife = 2;
				break;
			case 2: // 5 vies
				GameManager.instance.initialNbLife = 4;
				break;
			case 3: // 10 vies
				GameManager.instance.initialNbLife = 9;
				break;
			}
			break;
		}

		// Enemy spawning is on unless the enemy selector shows no, which is index 1.
		GameManager.instance.enemySpawnEnabled = this.enemySelector.index != 1;

		GameManager.instance.firstLevel = Rand.Int (0, GameManager.instance.levels.Length - 1);

		// Index 0 of the shared yes/no list is yes, so only that choice allows super powers.
		if (this.superPowerSelector.index == 0) 
		{
			GameManager.instance.superPowerAllowed = true;
		} else 
		{
			GameManager.instance.superPowerAllowed = false;
		}

		// On passe au menu de selection des joueurs

		MenuSoundManager.instance.Play (MenuSound.VALIDATE);
		CharaSelect charaSelect = this.GetSibling ("CharaSelect").GetComponent<CharaSelect> ();
		this.menu.manager.EnterRootMenu (charaSelect, false);
	}

	#endregion
}
