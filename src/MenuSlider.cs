using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// A value from 0 to 1 changed by steps with left and right; changes made from code fire no event.
public class MenuSlider : PeldariaBehaviour, IMoveHandler
{
    public float step = 0.1f;

    // Called with the new value when the player moves the slider.
    public UnityEvent<float> onValueChanged = new UnityEvent<float>();
    public UnityEvent onMoved = new UnityEvent();

    private float _value;

    public float value
    {
        get { return _value; }
        set
        {
            _value = Mathf.Clamp01(value);
            GetChildComponent<Image>("Fill").fillAmount = _value;
        }
    }

    public void OnMove(AxisEventData eventData)
    {
        float direction = 0f;
        if (eventData.moveDir == MoveDirection.Right)
            direction = 1f;
        else if (eventData.moveDir == MoveDirection.Left)
            direction = -1f;
        else
            return;

        eventData.Use();
        float previous = _value;
        value = Mathf.Round((_value + direction * step) / step) * step;
        if (!Mathf.Approximately(previous, _value))
        {
            onValueChanged.Invoke(_value);
            onMoved.Invoke();
        }
    }
}
