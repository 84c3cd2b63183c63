/*
 * Tells any object stepping on or off this block that has an IGroundUser component that it is
 * entering or leaving mud; staying on it does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MudBlock : PeldariaBehaviour , IStepListener
{
    public MudBlock() {
    }

    GameObject IStepListener.gameObject => this.gameObject;

    public void OnStepEnter(GameObject gameObject) {
        IGroundUser user = gameObject.GetComponent<IGroundUser>();
        if (user == null) {
            return;
        }
        user.NotifyEnteringMud();
    }

    public void OnStepStay(GameObject gameObject) {
    }

    public void OnStepExit(GameObject gameObject) {
        IGroundUser user = gameObject.GetComponent<IGroundUser>();
        if (user == null) {
            return;
        }
        user.NotifyLeavingMud();
    }
}
