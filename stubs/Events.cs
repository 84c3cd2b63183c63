// Stand-in for Unity's UnityEngine.Events (UnityAction, UnityEvent) and UnityEngine.Serialization, written from the game's calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    // The listeners added from code, called in the order they were added.
    public class UnityEvent
    {
        List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { _listeners.Add(call); }

        public void Invoke()
        {
            foreach (UnityAction call in _listeners.ToArray()) call();
        }
    }

    public class UnityEvent<T0>
    {
        List<UnityAction<T0>> _listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { _listeners.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in _listeners.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.Serialization
{
    // Unused by the game, which only names the namespace in a using directive; this type makes the namespace exist.
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
    }
}
