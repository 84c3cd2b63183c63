using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// A button on a row of a scroll view: the view scrolls to show its row when it is selected.
public class MenuScrollViewButton : Button, ISelectHandler
{
    // The buttons reached with up and down.
    public GameObject above
    {
        set
        {
            Navigation n = navigation;
            n.mode = Navigation.Mode.Explicit;
            n.selectOnUp = value.GetComponent<Selectable>();
            navigation = n;
        }
    }

    public GameObject below
    {
        set
        {
            Navigation n = navigation;
            n.mode = Navigation.Mode.Explicit;
            n.selectOnDown = value.GetComponent<Selectable>();
            navigation = n;
        }
    }

    public void OnSelect(BaseEventData eventData)
    {
        // Rows go down from the top of the content.
        RectTransform row = transform.parent.GetComponent<RectTransform>();
        RectTransform content = row.parent.GetComponent<RectTransform>();
        RectTransform viewport = content.parent.GetComponent<RectTransform>();

        float top = -row.anchoredPosition.y;
        float bottom = top + row.rect.height;
        Vector2 pos = content.anchoredPosition;
        if (top < pos.y)
            pos.y = top;
        else if (bottom > pos.y + viewport.rect.height)
            pos.y = bottom - viewport.rect.height;
        content.anchoredPosition = pos;
    }
}
