// Stand-in for Unity's Animator and StateMachineBehaviour, written from the game's calls: the Animator holds its
// parameters, its speed and the state each layer was told to play, and draws nothing. The host plays the part of
// the animator controller: it attaches the state behaviours and plays the next state when a clip would end.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int _hash;
        internal float _normalizedTime;

        public int shortNameHash { get { return _hash; } }

        // The time given to Play, in clip lengths.
        public float normalizedTime { get { return _normalizedTime; } }

        public bool IsName(string name) { return Animator.StringToHash(name) == _hash; }
    }

    // Attached to animator states: called as the Animator enters and leaves them.
    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        struct Attached
        {
            public StateMachineBehaviour behaviour;
            public int state;
        }

        Dictionary<int, float> _floats = new Dictionary<int, float>();
        Dictionary<int, int> _integers = new Dictionary<int, int>();
        Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        Dictionary<int, AnimatorStateInfo> _layers = new Dictionary<int, AnimatorStateInfo>();
        List<Attached> _behaviours = new List<Attached>();

        public float speed { get; set; } = 1f;

        // A stable hash of a state or parameter name (32-bit FNV-1a).
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name)
            {
                h ^= c;
                h *= 16777619;
            }
            return (int)h;
        }

        public void SetFloat(string name, float value) { _floats[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { _floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { return _floats.TryGetValue(id, out float v) ? v : 0f; }

        public void SetInteger(string name, int value) { _integers[StringToHash(name)] = value; }
        public void SetInteger(int id, int value) { _integers[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { return _integers.TryGetValue(id, out int v) ? v : 0; }

        public void SetBool(string name, bool value) { _bools[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { _bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return _bools.TryGetValue(id, out bool v) && v; }

        // A trigger stays set until a transition (the host) resets it; GetBool reads it.
        public void SetTrigger(string name) { _bools[StringToHash(name)] = true; }
        public void SetTrigger(int id) { _bools[id] = true; }
        public void ResetTrigger(string name) { _bools[StringToHash(name)] = false; }
        public void ResetTrigger(int id) { _bools[id] = false; }

        public void Play(string stateName) { Play(StringToHash(stateName), -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }

        // Layer -1 is the first layer. Playing the current state again without a time leaves it as it is;
        // otherwise the behaviours leave the old state and enter the new one.
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            _layers.TryGetValue(layer, out AnimatorStateInfo old);
            if (old._hash == stateNameHash && float.IsNegativeInfinity(normalizedTime)) return;
            var info = new AnimatorStateInfo { _hash = stateNameHash, _normalizedTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime };
            _layers[layer] = info;
            if (old._hash != 0)
                foreach (Attached a in _behaviours.ToArray())
                    if (a.state == 0 || a.state == old._hash) a.behaviour.OnStateExit(this, old, layer);
            foreach (Attached a in _behaviours.ToArray())
                if (a.state == 0 || a.state == stateNameHash) a.behaviour.OnStateEnter(this, info, layer);
        }

        // The state the layer plays (hash 0 before any Play).
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            _layers.TryGetValue(layerIndex, out AnimatorStateInfo info);
            return info;
        }

        // Host side, for the controller's part: attaches a behaviour to a state (or to every state when stateName is null).
        public void AddBehaviour(StateMachineBehaviour behaviour, string stateName)
        {
            _behaviours.Add(new Attached { behaviour = behaviour, state = stateName == null ? 0 : StringToHash(stateName) });
        }

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            foreach (Attached a in _behaviours)
                if (a.behaviour is T t) return t;
            return null;
        }
    }
}
