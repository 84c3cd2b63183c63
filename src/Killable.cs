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
        // A victim may kill another in its OnKill: take them out of the shared list first
        go.GetComponents<IKillable>(_killables);
        IKillable[] killables = _killables.ToArray();
        _killables.Clear();

        for (int i = 0; i < killables.Length; ++i)
        {
            killables[i].OnKill();
        }
    }
}
