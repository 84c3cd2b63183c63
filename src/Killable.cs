using System.Collections.Generic;
using UnityEngine;

[AutoInitialized]
public static class Killable
{
    private static List<IKillable> _killables;

    static Killable()
    {
        _killables = new List<IKillable>(10);
    }

    public static void Kill(GameObject go)
    {
        go.GetComponents<IKillable>(_killables);
        for (int i = 0; i < _killables.Count; ++i)
        {
            _killables[i].OnKill();
        }
        _killables.Clear();
    }
}
