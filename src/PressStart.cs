using UnityEngine;

// Root of the "PressStart" scene: START on any controller goes to the title, whose menus then follow that controller.
public class PressStart : PressButtonRoot
{
    protected override GameButton button
    {
        get { return GameButton.START; }
    }

    protected override void Leave(int controller)
    {
        GameManager.instance.initialController = controller;
        GameManager.instance.GoToTitle();
    }
}
