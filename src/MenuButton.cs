using UnityEngine;
using UnityEngine.UI;

// A menu's button that its menu animates as it shows and hides.
public class MenuButton : Button, IMenuElement
{
    public void Normal()
    {
        GetComponent<Animator>().Play("Normal");
    }

    public void Appear()
    {
        GetComponent<Animator>().Play("Appear");
    }

    public void Disappear()
    {
        GetComponent<Animator>().Play("Disappear");
    }
}
