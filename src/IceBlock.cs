/*
 * Tells any object stepping on or off this block that has an IGroundUser component that it is
 * entering or leaving ice; staying on it does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class IceBlock : PeldariaBehaviour , IStepListener
{
    public IceBlock() {
    }

    GameObject IStepListener.gameObject => this.gameObject;

    public void OnStepEnter(GameObject gameObject) {
        IGroundUser user = gameObject.GetComponent<IGroundUser>();
        if (user == null) {
            return;
        }
        user.NotifyEnteringIce();
    }

    public void OnStepStay(GameObject gameObject) {
    }

    public void OnStepExit(GameObject gameObject) {
        IGroundUser user = gameObject.GetComponent<IGroundUser>();
        if (user == null) {
            return;
        }
        user.NotifyLeavingIce();
    }
}
