/*
 * Sets the text of the TextMeshProUGUI on its own object and plays the Appear or Disappear state
 * of the Animator there.
 */
using UnityEngine;
using TMPro;

// Title bar shared by the sub menus.
[RequireComponent(typeof(TextMeshProUGUI), typeof(Animator))]
public class MenuHeader : PeldariaBehaviour
{
    public void SetText(string text)
    {
        GetComponent<TextMeshProUGUI>().text = text;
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
