using UnityEngine;

public class PowerUpGroup : PeldariaBehaviour, ILevelListener
{
	// PowerUpGroup

	public PowerUp[] powerUps;

	protected override void OnStart()
	{
		base.OnStart ();

		// On choisi un power up a afficher
		// On configure les power ups pour qu'ils sachent qu'ils font partie d'un groupe
		if (this.powerUps.Length > 1) 
		{
			// The integer overload excludes the maximum, so exactly one valid index stays real.
			int shownIndex = Random.Range (0, this.powerUps.Length);
			for (int i = 0; i < this.powerUps.Length; ++i) 
			{
				// Si l'objet est celui choisi, il ne faut pas qu'il soit fake
				// Sinon, il faut qu'il le soit
				this.powerUps[i].fake = (i != shownIndex);
				this.powerUps[i].group = this;
			}
		}
	}

	#region ILevelListener implementation

	public virtual void OnLevelWon()
	{
	}

	public virtual void OnLevelDisapear()
	{
	}

	#endregion

	// Notifications
	
	// Le power up a ete ramasse
	// Il faut s'assurer que les autres PowerUp disparaissent
	public void OnPowerUpTaken ()
	{
		for (int i = 0; i < this.powerUps.Length; ++i) 
		{
			// Skips the real one and inactive ones; Disappear is a no-op for one already taunting.
			if (this.powerUps[i].fake == true && this.powerUps[i].gameObject.activeSelf == true) 
			{
				this.powerUps[i].Disappear ();
			}
		}
	}
};
