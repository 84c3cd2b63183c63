/*
 * Walks the linked list of IListener behaviours kept by PeldariaBehaviour, yielding those of type
 * T that pass optional filters for scene, tag, active state and one excluded object. Iterate wraps
 * an Enumerator in a foreach-able sequence; the Enumerator can also be driven directly.
 */
using UnityEngine.SceneManagement;

public static class Listener
{
    /// <summary>
    /// Yields every T in every scene, active or not, with no tag filter and no exclusion.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<T> Iterate<T>() where T : class, IListener
    {
        var e = new Enumerator<T>(false);
        while (e.MoveNext())
            yield return e.Current;
    }

    public struct Enumerator<T> where T : class, IListener
    {
        private PeldariaBehaviour _current;
        private T _currentT;
        private int _scene; // build index + 1; 0 (as in a default Enumerator) for every scene
        private string _tag;
        private bool _activeOnly;
        private object _exclude;

        public Enumerator(UnityEngine.SceneManagement.Scene scene, bool activeOnly = false, string tag = null, object exclude = null)
        {
            _current = null;
            _currentT = null;
            // Stored as build index + 1 so that 0 can mean any scene; a scene with build index 2
            // is stored as 3.
            _scene = scene.buildIndex + 1;
            _tag = tag;
            _activeOnly = activeOnly;
            _exclude = exclude;
        }

        public Enumerator(bool activeOnly, string tag = null, object exclude = null)
        {
            _current = null;
            _currentT = null;
            _scene = 0;
            _tag = tag;
            _activeOnly = activeOnly;
            _exclude = exclude;
        }

        public T Current { get { return _currentT; } }

        /// <summary>
        /// Starts at the head on the first call, otherwise moves to the next node, and returns true
        /// at the first node that passes every filter. At the end of the list _current stays on the
        /// last node, so further calls keep returning false until Reset.
        /// </summary>
        public bool MoveNext()
        {
            for(;;)
            {
                if(_current == null)
                {
                    _current = PeldariaBehaviour.firstListener;
                    if (_current == null)
                        return false;
                }
                else
                {
                    if (_current.nextListener == null)
                        return false;
                    _current = _current.nextListener;
                }

                _currentT = _current as T;
                if(_currentT != null)
                {
                    if (_scene == 0 || _scene == _current.gameObject.scene.buildIndex + 1)
                    {
                        // A null or empty tag turns the tag filter off.
                        if (string.IsNullOrEmpty(_tag) || _current.CompareTag(_tag))
                        {
                            if (!_activeOnly || _current.gameObject.activeInHierarchy)
                            {
                                // exclude is compared by reference, so passing the caller itself
                                // leaves it out of the walk.
                                if (!ReferenceEquals(_exclude, _current))
                                    return true;
                            }
                        }
                    }
                }
            }
        }

        public void Reset()
        {
            _current = null;
            _currentT = null;
        }
    }
}
