/*
 * Shows one string of list, chosen by index, in its Value child. Left and right step the index
 * with wrap, play the tick animation and the move sound, then report the new index. Setting list
 * or index from code only refreshes the text.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

// Chooses one value of a list with left and right; changes made from code fire no event.
public class Selector : PeldariaBehaviour, IMoveHandler
{
    // Called with the new index when the player changes the value.
    public UnityEvent<int> onValueChanged = new UnityEvent<int>();

    private string[] _list = new string[0];
    private int _index;

    public string[] list
    {
        get { return _list; }
        set
        {
            _list = value;
            Refresh();
        }
    }

    public int index
    {
        get { return _index; }
        set
        {
            _index = value;
            Refresh();
        }
    }

    public string titleKey
    {
        set { GetChildComponent<TextTranslator>("Title").key = value; }
    }

    void Refresh()
    {
        // An index outside the list, or an empty list, shows an empty text.
        GetChildComponent<TextMeshProUGUI>("Value").text = _index >= 0 && _index < _list.Length ? _list[_index] : "";
    }

    void Move(SelectorButtonDirection direction)
    {
        int step = direction == SelectorButtonDirection.RIGHT ? 1 : -1;
        // The index wraps both ways: with 3 values, left from 0 gives (0-1+3)%3 = 2, and right
        // from 2 gives 0.
        index = (_index + step + _list.Length) % _list.Length;
        GetComponent<Animator>().Play(direction == SelectorButtonDirection.RIGHT ? "TickRight" : "TickLeft");
        MenuSoundManager.instance.Play(MenuSound.MOVE);
        onValueChanged.Invoke(_index);
    }

    public void OnMove(AxisEventData eventData)
    {
        if (eventData.moveDir == MoveDirection.Right)
        {
            Move(SelectorButtonDirection.RIGHT);
            eventData.Use();
        }
        else if (eventData.moveDir == MoveDirection.Left)
        {
            Move(SelectorButtonDirection.LEFT);
            eventData.Use();
        }
    }
}
