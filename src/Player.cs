/*
 * Holds one player's match state: identity, controller, character, lives, a flower meter for the
 * super power, a held power-up and status flags. Changes to lives, death, the meter and the super
 * power call NotifyChanged, which sends OnPlayerChanged(id) to every IPlayerListener that
 * Listener.Enumerator yields. Giving and consuming a power-up send their own events instead. The
 * constructor calls Reset, which reads GameManager.instance, so that instance must exist before
 * any Player is built. SetMaster, the appearing and winner setters and the character setter change
 * state without notifying anyone.
 */
using UnityEngine;


public class Player
{
    // base data

    private int _id;
    private int _controller;
    private int _character;
    private int _nbRequiredFlowerForSuperPower;
    private int _nbFlowerForSuperPower;
    private int _nbLife;
    private float _remainingSuperPower;
    private PowerUpType _powerUp;
	private bool _isUsingSuperPower;
    private bool _isMaster;
    private bool _isDead;
    private bool _isAppearing;
    private bool _isWinner;


    // utility

	public GameObject avatarGameObject;
    public Avatar avatarComponent;
    public int score;



    // initialization

    public Player(int id, int controller)
    {
        _id = id;
        _controller = controller;
		avatarGameObject = null;
        avatarComponent = null;
        Reset();
    }

    public int id
	{
		get {
            return _id;
        }
	}

    public int controller
    {
        get
        {
            return _controller;
        }
    }

    public int character
    {
        get
        {
            return _character;
        }
        set
        {
            _character = value;
        }
    }

    public int nbRequiredFlowerForSuperPower
    {
        get {
            return _nbRequiredFlowerForSuperPower;
        }
    }

    public int nbFlowerForSuperPower
    {
        get {
            return _nbFlowerForSuperPower;
        }
    }

    /// <summary>
    /// Needs an exact match, so right after Reset both values are 0 and this reads true until
    /// SetNbFlowerForSuperPower sets a requirement.
    /// </summary>
    public bool canUseSuperPower
    {
        get {
            return _nbFlowerForSuperPower == _nbRequiredFlowerForSuperPower;
        }
    }

    public bool isUsingSuperPower
    {
        get {
            return _isUsingSuperPower;
        }
    }

    public float remainingSuperPower
    {
        get {
            return _remainingSuperPower;
        }
    }

    public PowerUpType powerUp
    {
        get {
            return _powerUp;
        }
    }

    public bool isMaster
    {
        get {
            return _isMaster;
        }
    }

    public int nbLife
    {
        get {
            return _nbLife;
        }
        set {
            _nbLife = value;
            NotifyChanged();
        }
    }

    public bool isDead
    {
        get {
            return _isDead;
        }
        // Listeners hear the death change before the power-up is cleared, and setting true fires
        // OnPlayerUsePowerUp even when no power-up is held.
        set {
            _isDead = value;
            NotifyChanged();
            if (_isDead) {
                ConsumePowerUp();
            }
        }
    }

    public bool isAppearing
    {
        get {
            return _isAppearing;
        }
    }

    public bool isWinner
    {
        get {
            return _isWinner;
        }
    }

    /// <summary>
    /// Leaves _isMaster, _isAppearing and the character untouched, and sends no notification.
    /// </summary>
    public void Reset()
    {
        _powerUp = PowerUpType.NONE;
        _nbRequiredFlowerForSuperPower = 0;
        _nbFlowerForSuperPower = 0;
        _isUsingSuperPower = false;
        _remainingSuperPower = 0;
        _isDead = false;
        _isWinner = false;

        _nbLife = GameManager.instance.initialNbLife;
        score = 0;
    }

    /// <summary>
    /// Unlike Reset, this keeps lives, the held power-up and the flower requirement, and clears
    /// only the meter and super-power state.
    /// </summary>
    public void Resurect()
    {
        _nbFlowerForSuperPower = 0;
        _isUsingSuperPower = false;
        _remainingSuperPower = 0;
        _isDead = false;
        NotifyChanged();
    }

    private void NotifyChanged()
    {
        // Each listener gets this player's id and reads whatever state it needs back through the
        // properties.
        Listener.Enumerator<IPlayerListener> listeners = new Listener.Enumerator<IPlayerListener>(true, null, null);
        while (listeners.MoveNext()) {
            listeners.Current.OnPlayerChanged(_id);
        }
    }

    public void SetMaster(bool master)
    {
        _isMaster = master;
    }

    public void SetNbFlowerForSuperPower(int nb)
    {
        // Changes only the requirement; the flowers already collected are not reset.
        _nbRequiredFlowerForSuperPower = nb;
        NotifyChanged();
    }

    public void GiveFlowerForSuperPower()
    {
        _nbFlowerForSuperPower++;
        // Clamps the meter at the requirement: with 5 required and 5 held, another flower gives 6,
        // which drops back to 5.
        if (_nbFlowerForSuperPower > _nbRequiredFlowerForSuperPower) {
            _nbFlowerForSuperPower = _nbRequiredFlowerForSuperPower;
        }
        NotifyChanged();
    }

    public void LoseFlowersForSuperPower(float proportion)
    {
        // Loses a floored share of the requirement: with 10 required and proportion 0.25,
        // floor(2.5) removes 2 flowers, and 1 held would go to -1, then be clamped to 0.
        _nbFlowerForSuperPower -= (int) Mathf.Floor(_nbRequiredFlowerForSuperPower * proportion);
        if (_nbFlowerForSuperPower < 0) {
            _nbFlowerForSuperPower = 0;
        }
        NotifyChanged();
    }

    public void StartUsingSuperPower()
    {
        // Spending the meter empties it and starts remaining at 1; SetRemainingSuperPower then
        // stores later values without a range check.
        _nbFlowerForSuperPower = 0;
        _isUsingSuperPower = true;
        _remainingSuperPower = 1;
        NotifyChanged();
    }

    public void SetRemainingSuperPower(float remaining)
	{
        _remainingSuperPower = remaining;
        NotifyChanged();
	}

    public void StopUsingSuperPower()
    {
        // Leaves _remainingSuperPower at its last value.
        _isUsingSuperPower = false;
        NotifyChanged();
    }

    public void GivePowerUp(PowerUpType type, float rollTime)
    {
        // Overwrites any held power-up without consuming it; rollTime is only passed on to
        // listeners.
        _powerUp = type;
        Listener.Enumerator<IPlayerListener> listeners = new Listener.Enumerator<IPlayerListener>(true, null, null);
        while (listeners.MoveNext()) {
            listeners.Current.OnPlayerGotPowerUp(_id, rollTime);
        }
    }

    public void ConsumePowerUp()
    {
        _powerUp = PowerUpType.NONE;
        Listener.Enumerator<IPlayerListener> listeners = new Listener.Enumerator<IPlayerListener>(true, null, null);
        while (listeners.MoveNext()) {
            listeners.Current.OnPlayerUsePowerUp(_id);
        }
    }

    public void SetAppearing()
    {
        _isAppearing = true;
    }

    public void ClearAppearing()
    {
        _isAppearing = false;
    }

    public void SetWinner()
    {
        _isWinner = true;
    }
}
