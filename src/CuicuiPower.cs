using UnityEngine;

// Vanille's spell: while it lasts, id is the caster's and every victim suffers it
public class CuicuiPower : MonoBehaviour
{
    public static CuicuiPower instance;

    private int _id;
    private IAvatar _user;
    private float _duration;
    private float _remainingTime;

    public int id
    {
        get { return _id; }
    }

    public CuicuiPower()
    {
        instance = this;
        _id = -1;
    }

    // Returns the number of victims killed by the spell
    public int Use(IAvatar user, float duration)
    {
        _id = user.id;
        _user = user;
        _duration = duration;
        _remainingTime = duration;

        int nbKilled = 0;
        Listener.Enumerator<ICuicuiPowerVictim> victims = new Listener.Enumerator<ICuicuiPowerVictim>(true);
        while (victims.MoveNext())
        {
            if (victims.Current.OnCuicuiPowerActivate())
                ++nbKilled;
        }
        return nbKilled;
    }

    private void Stop()
    {
        _user.StopUsingSuperPower();
        _user = null;
        _id = -1;
    }

    private void FixedUpdate()
    {
        if (_id < 0)
            return;

        // The spell ends with its time, or as soon as its caster leaves play
        if (!_user.gameObject.activeInHierarchy)
        {
            Stop();
            return;
        }

        _remainingTime = Mathf.Max(_remainingTime - Time.fixedDeltaTime, 0.0f);
        _user.SetRemainingSuperPower(_remainingTime / _duration);

        if (Mathf.Approximately(_remainingTime, 0.0f))
            Stop();
    }
}
