using UnityEngine;
using UnityEngine.EventSystems;

[System.Serializable]
public struct PowerUpProbability
{
	public PowerUpType type;
	public float probability;
	public PowerUpProbability (PowerUpType t, float p) { this.type = t; this.probability = p; }
};

public class PowerUp : Actor
{
	// PowerUp

	// Tableau de probabilite des power ups 
	private static PowerUpProbability[] _powerUps =
	{
		new PowerUpProbability (PowerUpType.MISSILE, 0.5f), 
		new PowerUpProbability (PowerUpType.MINE, 0.3f), 
		new PowerUpProbability (PowerUpType.BOMB, 0.2f)
	};

	// Parametres

	[System.NonSerialized] public bool fake;
	/// <summary>
	/// Set only by PowerUpGroup, and only when the group has more than one entry.
	/// </summary>
	[System.NonSerialized] public PowerUpGroup group;
	public PowerUpType forcedType;

	public float disappearTime;
	public float tauntTime;

	// Variables locales
	
	private Sound _getSound;
	private Sound _laughSound;

	#region Actor implementation

	protected override void Awake ()
	{
		base.Awake ();

		this._disappearState = new DisappearState (this);
		this._laughState = new LaughState (this);
		this._getSound = this.GetChildComponent<Sound> ("GetSound");
		this._laughSound = this.GetChildComponent<Sound> ("LaughSound");
	}

	protected override void OnStart()
	{
		base.OnStart ();

		this.currentState = null;
		this.SetAnimatorNextState ("Idle");
	}

	#endregion

	#region Interaction with player

	void OnTriggerStay2D (Collider2D col)
	{
		// A non-null state means it is already taken, taunting or disappearing, so only the first
		// valid contact counts.
		if (this.currentState != null) 
		{
			return;
		}

		if (col.CompareTag ("Player") == false) 
		{
			return;
		}

		GameObject go = ExecuteEvents.GetEventHandler <IPowerUpUser> (col.gameObject);
		if (go == null) 
		{
			return;
		}
		
		IPowerUpUser player = go.GetComponent <IPowerUpUser> ();
		if (player == null) 
		{
			return;
		}

		// A player who cannot take it leaves it in place for a later contact.
		if (player.canGetPowerUp == false) 
		{
			return;
		}

		// A fake gives nothing and does not notify the group.
		if (this.fake == true) 
		{
			this.currentState = this._laughState;
			return;
		}

		// On calcule le power up choisi

		PowerUpType type = PowerUpType.NONE;

		// A forced type bypasses the weighted table entirely.
		if (this.forcedType != PowerUpType.NONE) 
		{
			type = forcedType;
		} 
		else 
		{
			// On calcule la probabilite totale
			
			float prob_total = 0;
			
			for (int i = 0; i < _powerUps.Length; ++i) 
			{
				prob_total += _powerUps [i].probability;
			}
			
			// On calcule le numero aleatoire
			
			float random = Random.Range (0.0f, prob_total);
			
			// On cherche la zone ou se trouve le nombre aleatoire
			
			prob_total = 0;
			
			for (int i = 0; i < _powerUps.Length; ++i) 
			{
				if (random >= prob_total && random < prob_total + _powerUps [i].probability) 
				{
					type = _powerUps [i].type;
					break;
				}
				
				prob_total += _powerUps [i].probability;
			}
			
			// Si on a pas le type, on s'arrange pour le selectionner tout le temps
			
			if (type == PowerUpType.NONE) 
			{
				type = _powerUps [_powerUps.Length - 1].type;
			}
		}

		// On le passe au joueur

		player.GivePowerUp (type);

		// Si on a un group, on previent qu'on a ramasse l'objet

		if (this.group != null) 
		{
			// Lets the group hide the remaining fakes.
			this.group.OnPowerUpTaken ();
		}

		// On disparait

		this.currentState = this._disappearState;
	}

	#endregion

	#region Object methods

	// Cette methode force la disparition de l'objet par un autre script
	// Utilise par le PowerUpGroup pour s'assurer qu'un seul objet soit ramasse
	// dans le groupe
	public void Disappear ()
	{
		// Does nothing if a state is already running, so it never interrupts a taunt or restarts a
		// disappearance.
		if (this.currentState != null) 
		{
			return;
		}
		this.currentState = this._disappearState;
	}

	#endregion

	#region Power up state

	protected StateMachine.State Disappearing () { return _disappearState; }
	protected StateMachine.State MakingLaugh () { return _laughState; }

	private DisappearState _disappearState;
	private LaughState _laughState;

	// Disparition

	private class DisappearState : StateMachine.State
	{
		PowerUp self;
		float _endTime;
		
		public DisappearState (PowerUp s) { this.self = s; }
		public override void OnEnter ()
		{
			this.self.SetAnimatorNextState ("Disappear");
			this.self._getSound.Play (0);

			this._endTime = Time.fixedTime + this.self.disappearTime;
		}

		public override StateMachine.State Step () 
		{
			if (this._endTime <= Time.fixedTime) 
			{
				// Null ends the state once the time is up; OnExit then hides the object.
				return null;
			}
			
			return this;
		}

		public override void OnExit ()
		{
			this.self.gameObject.SetActive(false);
		}
	}

	// Rire moqueur

	private class LaughState : StateMachine.State
	{
		PowerUp self;
		float _endTime;
		
		public LaughState (PowerUp s) { this.self = s; }
		public override void OnEnter ()
		{
			self.SetAnimatorNextState ("Taunt");
			self._laughSound.Play (0);

			this._endTime = Time.fixedTime + this.self.tauntTime;
		}
		
		public override StateMachine.State Step () 
		{
			if (this._endTime <= Time.fixedTime) 
			{
				return null;
			}
			
			return this;
		}

		public override void OnExit ()
		{
			this.self.gameObject.SetActive(false);
		}
	}
	#endregion
};
