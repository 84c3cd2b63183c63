/*
 * Shows one control hint as an optional button icon and an optional key label: Set picks the
 * sprite for a button code and fills the text, hiding either part when its string is null or
 * empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControlDisplay : PeldariaBehaviour
{
    public Sprite AButton;
    public Sprite BButton;
    public Sprite XButton;
    public Sprite YButton;
    public Sprite LButton;
    public Sprite RButton;
    public Sprite RBButton;
    public Sprite LBButton;
    public Sprite RTButton;
    public Sprite LTButton;
    public Sprite RightButton;
    public Sprite LeftButton;
    public Sprite UpButton;
    public Sprite DownButton;
    public Sprite MenuButton;
    public Sprite ViewButton;
    public Sprite BackButton;
    public Text text;
    public Image image;

    public void Set(string key, string button)
    {
        if(string.IsNullOrEmpty(button))
        {
            image.gameObject.SetActive(false);
        }
        else
        {
            image.gameObject.SetActive(true);
            // A code not listed here leaves the image active with whatever sprite it had before.
            // RS and LS use RButton and LButton, START uses MenuButton.
            switch(button)
            {
                case "A":
                    image.sprite = AButton;
                    break;
                case "B":
                    image.sprite = BButton;
                    break;
                case "X":
                    image.sprite = XButton;
                    break;
                case "Y":
                    image.sprite = YButton;
                    break;
                case "RS":
                    image.sprite = RButton;
                    break;
                case "LS":
                    image.sprite = LButton;
                    break;
                case "RB":
                    image.sprite = RBButton;
                    break;
                case "LB":
                    image.sprite = LBButton;
                    break;
                case "RT":
                    image.sprite = RTButton;
                    break;
                case "LT":
                    image.sprite = LTButton;
                    break;
                case "RIGHT":
                    image.sprite = RightButton;
                    break;
                case "LEFT":
                    image.sprite = LeftButton;
                    break;
                case "UP":
                    image.sprite = UpButton;
                    break;
                case "DOWN":
                    image.sprite = DownButton;
                    break;
                case "START":
                    image.sprite = MenuButton;
                    break;
                case "BACK":
                    image.sprite = BackButton;
                    break;
                case "VIEW":
                    image.sprite = ViewButton;
                    break;
            }
        }

        if(string.IsNullOrEmpty(key))
        {
            text.gameObject.SetActive(false);
        }
        else
        {
            text.gameObject.SetActive(true);
            // With an icon shown the key gets a leading slash. Example: Set("Esc", "B") shows the
            // B sprite and "/Esc"; Set("Esc", null) hides the icon and shows "Esc".
            if(!string.IsNullOrEmpty(button))
            {
                text.text = $"/{key}";
            }
            else
            {
                text.text = key;
            }
        }
    }
}
