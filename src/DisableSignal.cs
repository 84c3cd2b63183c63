/*
 * Tells its listener once when this GameObject is disabled, skipping a null or destroyed listener,
 * then clears it.
 */
using System;
using UnityEngine;

public class DisableSignal : MonoBehaviour
{
    [NonSerialized]
    public IDisableListener listener;

    void OnDisable()
    {
        if (listener != null && !listener.Equals(null))
            listener.OnGameObjectDisable(this.gameObject);
        listener = null;
    }
}
