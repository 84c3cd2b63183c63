/*
 * Registers each direct child with Register under its scene and name on Awake, and unregisters the
 * direct children present at destroy time.
 */
using UnityEngine;
    
public class RegisterChildren : MonoBehaviour
{
    void Awake()
    {
        for ( int i = 0, self = transform.childCount; i != self; ++i )
            Register._Register(this.transform.GetChild(i).gameObject);
    }

    void OnDestroy()
    {
        for (int i = 0, self = transform.childCount; i != self; ++i)
            Register._Unregister(this.transform.GetChild(i).gameObject);
    }
}
