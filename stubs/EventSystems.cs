// Stand-in for Unity's UnityEngine.EventSystems, written from the game's calls: the selection, the input module that
// the EventSystem runs each frame, and the events (submit, cancel, move, select) sent to the handlers of a GameObject.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public interface ICancelHandler : IEventSystemHandler { void OnCancel(BaseEventData eventData); }

    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }

    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public enum MoveDirection { Left, Up, Right, Down, None }

    public class BaseEventData
    {
        readonly EventSystem _eventSystem;

        public BaseEventData(EventSystem eventSystem) { _eventSystem = eventSystem; }

        // A handler that uses the event stops it from going further.
        public bool used { get; private set; }

        public void Use() { used = true; }

        public GameObject selectedObject
        {
            get { return _eventSystem.currentSelectedGameObject; }
            set { _eventSystem.SetSelectedGameObject(value, this); }
        }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 moveVector { get; set; }

        public MoveDirection moveDir { get; set; } = MoveDirection.None;
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<ISubmitHandler> submitHandler { get; } = (h, e) => h.OnSubmit(e);

        public static EventFunction<ICancelHandler> cancelHandler { get; } = (h, e) => h.OnCancel(e);

        public static EventFunction<IMoveHandler> moveHandler { get; } = (h, e) => h.OnMove(ValidateEventData<AxisEventData>(e));

        public static EventFunction<ISelectHandler> selectHandler { get; } = (h, e) => h.OnSelect(e);

        public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, e) => h.OnDeselect(e);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (!(data is T t)) throw new ArgumentException("Invalid type: " + data?.GetType() + " passed to event expecting " + typeof(T));
            return t;
        }

        // Calls the function on each active handler of the target; true if there was one.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            var handlers = new List<T>();
            foreach (Component c in target.GetComponents<Component>())
                if (c is T handler && ShouldSendTo(c)) handlers.Add(handler);
            foreach (T handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    // Unity's ExecuteEvents logs a handler's exception and goes on to the next
                    // handler; while Engine.rethrow is true this stub throws it instead, so the
                    // target's later handlers are not called.
                    Debug.LogException(e);
                    if (Engine.rethrow) ExceptionDispatchInfo.Capture(e).Throw();
                }
            }
            return handlers.Count > 0;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            if (go == null) return false;
            foreach (Component c in go.GetComponents<Component>())
                if (c is T && ShouldSendTo(c)) return true;
            return false;
        }

        // The first object from root up through its parents that has an active handler of T.
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            if (root == null) return null;
            for (Transform t = root.transform; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }

        static bool ShouldSendTo(Component c)
        {
            return !(c is Behaviour b) || b.isActiveAndEnabled;
        }
    }

    // Holds the selected object and runs the input module of its GameObject each frame.
    public class EventSystem : MonoBehaviour
    {
        static EventSystem _current;

        GameObject _selected;
        bool _selecting;

        // The first enabled EventSystem.
        public static EventSystem current
        {
            get
            {
                if (_current != null && _current.isActiveAndEnabled) return _current;
                _current = null;
                foreach (EventSystem system in Engine.Live<EventSystem>())
                    if (system.isActiveAndEnabled) return _current = system;
                return null;
            }
        }

        public GameObject firstSelectedGameObject { get; set; }

        public bool sendNavigationEvents { get; set; } = true;

        public GameObject currentSelectedGameObject { get { return _selected; } }

        protected virtual void Start()
        {
            if (_selected == null && firstSelectedGameObject != null) SetSelectedGameObject(firstSelectedGameObject);
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        // The old selection gets OnDeselect, then the new one OnSelect.
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (_selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            _selecting = true;
            if (selected != _selected)
            {
                ExecuteEvents.Execute(_selected, pointer, ExecuteEvents.deselectHandler);
                _selected = selected;
                ExecuteEvents.Execute(_selected, pointer, ExecuteEvents.selectHandler);
            }
            _selecting = false;
        }

        protected virtual void Update()
        {
            if (current != this) return;
            // Unity's EventSystem also updates every module and processes the first one whose
            // ShouldActivateModule is true, switching modules as the input changes; this stub just
            // runs Process on the first active and enabled BaseInputModule.
            foreach (BaseInputModule module in gameObject.GetComponents<BaseInputModule>())
            {
                if (!module.isActiveAndEnabled) continue;
                module.Process();
                return;
            }
        }
    }

    // An input module turns the devices into events; the EventSystem of its GameObject calls Process each frame.
    public abstract class BaseInputModule : MonoBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }

        public abstract void Process();
    }

    /// <summary>
    /// Unity's EventTriggerType has many more kinds (pointer, drag, scroll, submit, cancel, move
    /// and others), and its EventTrigger handles all of them; here only select and deselect exist,
    /// so an EventTrigger reacts to nothing else.
    /// </summary>
    public enum EventTriggerType { Select, Deselect }

    // Calls the UnityEvents given for each kind of event that reaches its GameObject (the scene's wiring of a menu's callbacks).
    public class EventTrigger : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.Select;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
                if (entry.eventID == id) entry.callback.Invoke(eventData);
        }

        public virtual void OnSelect(BaseEventData eventData) { Execute(EventTriggerType.Select, eventData); }

        public virtual void OnDeselect(BaseEventData eventData) { Execute(EventTriggerType.Deselect, eventData); }
    }
}
