/*
 * Calls OnKilled on every active IKillListener on the notified object and its parents, reusing one
 * static list that is cleared after each notification.
 */
using System.Collections.Generic;
using UnityEngine;
using UTools;

[AutoInitialized]
public static class KillNotifier {
	private static List<IKillListener>	_killListeners;

    
    static KillNotifier() {
        _killListeners = new List<IKillListener>(10);
    }

	public static void NotifyKilled(GameObject notified) {
        notified.GetComponentsInParent<IKillListener>(false, _killListeners);
        for (int i = 0; i < _killListeners.Count; ++i) {
            _killListeners[i].OnKilled();
        }
        _killListeners.Clear();
	}
}
