// Stand-in for Unity's Animator and StateMachineBehaviour, written from the game's calls: the Animator holds its
// parameters, its speed and the state each layer was told to play, and draws nothing. The host plays the part of
// the animator controller: it plays the next state when a clip would end.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int _hash;

        public int shortNameHash { get { return _hash; } }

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
        Dictionary<int, float> _floats = new Dictionary<int, float>();
        Dictionary<int, int> _integers = new Dictionary<int, int>();
        Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        Dictionary<int, AnimatorStateInfo> _layers = new Dictionary<int, AnimatorStateInfo>();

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

        public void SetInteger(string name, int value) { _integers[StringToHash(name)] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { return _integers.TryGetValue(id, out int v) ? v : 0; }

        public void SetBool(string name, bool value) { _bools[StringToHash(name)] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return _bools.TryGetValue(id, out bool v) && v; }

        // A trigger stays set until a transition (the host) resets it; GetBool reads it.
        public void SetTrigger(string name) { _bools[StringToHash(name)] = true; }

        public void Play(string stateName) { Play(StringToHash(stateName), -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(StringToHash(stateName), layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }

        // Layer -1 is the first layer.
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            _layers[layer] = new AnimatorStateInfo { _hash = stateNameHash };
        }

        // The state the layer plays (hash 0 before any Play).
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            _layers.TryGetValue(layerIndex, out AnimatorStateInfo info);
            return info;
        }
    }
}
