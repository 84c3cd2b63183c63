using UnityEngine;
using TMPro;

// Title bar shared by the sub menus.
public class MenuHeader : PeldariaBehaviour
{
    public void SetText(string text)
    {
        GetComponentInChildren<TextMeshProUGUI>(true).text = text;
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
