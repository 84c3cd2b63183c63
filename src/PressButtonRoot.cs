/*
 * Scene root that, from Kick until Halt or the first press, polls every controller each frame for
 * one button and hands the controller that pressed it to Leave. Subclasses choose the button and
 * what Leave does.
 */
using UnityEngine;

// A scene's root that, once kicked, waits for a button on any controller, then leaves the scene.
public abstract class PressButtonRoot : PeldariaBehaviour, IRoot
{
    private bool _waiting;

    protected virtual GameButton button
    {
        get { return GameButton.SUBMIT; }
    }

    protected virtual void Leave(int controller)
    {
        GameManager.instance.GoToTitle();
    }

    public void PreKick()
    {
        Gradient2DRenderer.enable = false;
    }

    public void Kick()
    {
        TimeManager.instance.locked = false;
        _waiting = true;
    }

    public void Halt()
    {
        _waiting = false;
    }

    private void Update()
    {
        if (!_waiting)
            return;

        int controller = InputManager.instance.AnyButtonWentDown(button);
        if (controller < 0)
            return;

        // Cleared before Leave, so a later press cannot call Leave again.
        _waiting = false;
        Leave(controller);
    }

    GameObject IRoot.gameObject
    {
        get { return gameObject; }
    }

    Transform IRoot.transform
    {
        get { return transform; }
    }
}
