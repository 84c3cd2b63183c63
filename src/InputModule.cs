/*
 * Turns the InputManager's buttons and menu axes into submit, cancel and move events on the
 * selected object. Each Process call sends at most one of these, submit first. It does nothing
 * while navigation events are off, nothing is selected, or the selection's IUIRoot is locked.
 */
using UnityEngine;
using UnityEngine.EventSystems;

// The EventSystem's input module: moves, submits and cancels in the menus with the controller allowed to.
public class InputModule : BaseInputModule
{
    public static InputModule instance;

    public float repeatDelay = 0.5f;
    public float repeatRate = 0.1f;

    private int _controller = -1;
    private Vector2 _lastMove;
    private float _nextMoveTime;

    public InputModule()
    {
        instance = this;
    }

    // The controller that drives the menus, -1 for any.
    public int controller
    {
        get { return _controller; }
        // A value past nbGamepads matches no device, so the menus then ignore all input.
        set { _controller = value; }
    }

    public void LockCursor()
    {
        Cursor.lockState = CursorLockMode.Confined;
    }

    public override void Process()
    {
        GameObject selected = eventSystem.currentSelectedGameObject;
        if (!eventSystem.sendNavigationEvents || selected == null)
            return;

        IUIRoot root = selected.GetComponentInParent<IUIRoot>();
        if (root != null && root.locked)
            return;

        if (WentDown(GameButton.SUBMIT))
        {
            ExecuteEvents.Execute(selected, new BaseEventData(eventSystem), ExecuteEvents.submitHandler);
        }
        else if (WentDown(GameButton.CANCEL))
        {
            // The cancel goes up the hierarchy until a handler uses it.
            BaseEventData data = new BaseEventData(eventSystem);
            GameObject target = ExecuteEvents.GetEventHandler<ICancelHandler>(selected);
            while (target != null)
            {
                // Each round stops once a handler marks the data used, or at the root. Otherwise
                // the search resumes from the parent, since GetEventHandler on the target would
                // return it again.
                ExecuteEvents.Execute(target, data, ExecuteEvents.cancelHandler);
                if (data.used || target.transform.parent == null)
                    break;
                target = ExecuteEvents.GetEventHandler<ICancelHandler>(target.transform.parent.gameObject);
            }
        }
        else
        {
            // On frames with a submit or cancel, Move does not run and _lastMove keeps its value.
            Move(selected);
        }
    }

    private bool WentDown(GameButton button)
    {
        if (_controller < 0)
            return InputManager.instance.AnyButtonWentDown(button) >= 0;
        return InputManager.instance.ButtonWentDown(_controller, button);
    }

    // A move on the first push, then again after repeatDelay and each repeatRate while held.
    private void Move(GameObject selected)
    {
        Vector2 move = Vector2.zero;
        // The loop stops at the first controller giving a move, lowest number first.
        for (int c = 0; c <= InputManager.nbGamepads && move == Vector2.zero; c++)
        {
            if (_controller < 0 || _controller == c)
            {
                float x = InputManager.instance.GetAxisPosition(c, GameAxis.MENU_X);
                float y = InputManager.instance.GetAxisPosition(c, GameAxis.MENU_Y);
                if (Mathf.Max(Mathf.Abs(x), Mathf.Abs(y)) >= 0.5f)
                    move = Mathf.Abs(x) > Mathf.Abs(y) ? new Vector2(Mathf.Sign(x), 0f) : new Vector2(0f, Mathf.Sign(y));
            }
        }

        if (move != Vector2.zero && (move != _lastMove || Time.unscaledTime >= _nextMoveTime))
        {
            AxisEventData data = new AxisEventData(eventSystem);
            data.moveVector = move;
            data.moveDir = move.x > 0f ? MoveDirection.Right : move.x < 0f ? MoveDirection.Left : move.y > 0f ? MoveDirection.Up : MoveDirection.Down;
            ExecuteEvents.Execute(selected, data, ExecuteEvents.moveHandler);
            // Held right from time 0, moves come at 0, 0.5, 0.6, 0.7 and so on. A new direction,
            // or a release in between, moves at once.
            _nextMoveTime = Time.unscaledTime + (move != _lastMove ? repeatDelay : repeatRate);
        }
        _lastMove = move;
    }
}
