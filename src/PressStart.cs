using UnityEngine;

// Root of the "PressStart" scene: START on any controller goes to the title, whose menus then follow that controller.
public class PressStart : PeldariaBehaviour, IRoot
{
    private bool _waiting;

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

        int controller = InputManager.instance.AnyButtonWentDown(GameButton.START);
        if (controller < 0)
            return;

        _waiting = false;
        GameManager.instance.initialController = controller;
        GameManager.instance.GoToTitle();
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
