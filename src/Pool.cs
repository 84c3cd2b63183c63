/*
 * Keeps a fixed set of pre-built child objects for each prefab, registered in a static table under
 * the prefab's name. Awake deactivates the first nb children. Get hands out an inactive one and
 * stamps its time. GetOldest returns the active object that was stamped earliest.
 */
using System.Collections.Generic;
using UnityEngine;

[AutoInitialized]
public class Pool : MonoBehaviour
{
    static Dictionary<string, Pool> _pools = new Dictionary<string, Pool>();

    public static Pool GetPool(string type)
    {
        Pool p;
        _pools.TryGetValue(type, out p);
        return p;
    }

    public GameObject prefab;
    public int nb;

    Pooled[] _pool;

    void Awake()
    {
        // A second Pool with the same prefab name replaces the first one in the table.
        _pools[prefab.name] = this;
        _pool = new Pooled[nb];
        for (int i = 0; i < nb; ++i)
        {
            // Needs at least nb children, which are taken in sibling order.
            GameObject go = transform.GetChild(i).gameObject;
            _pool[i].gameObject = go;
            Actor actor = go.GetComponent<Actor>();
            if (actor != null)
                actor.SetOriginalParent(this.transform);
            go.SetActive(false);
        }
    }

    void OnDestroy()
    {
        _pools.Remove(prefab.name);
    }

    public GameObject Get()
    {
        for (int i = 0; i < nb; ++i)
        {
            // Get does not activate the object, so the same object is returned again by the next
            // Get until the caller activates it.
            if (!_pool[i].gameObject.activeInHierarchy)
            {
                _pool[i].activationTime = Time.realtimeSinceStartup;
                return _pool[i].gameObject;
            }
        }
        return null;
    }

    public int GetNbAvailable()
    {
        int c = 0;
        for (int i = 0; i < _pool.Length; ++i)
        {
            if (!_pool[i].gameObject.activeInHierarchy)
                ++c;
        }
        return c;

    }

    public GameObject GetOldest()
    {
        float oldest = -1.0f;
        GameObject found = null;
        for (int i = 0; i < nb; ++i)
        {
            if (_pool[i].gameObject.activeInHierarchy)
            {
                // A value of oldest below 0 means nothing has been found yet.
                if (oldest < 0.0f || _pool[i].activationTime < oldest)
                {
                    oldest = _pool[i].activationTime;
                    found = _pool[i].gameObject;
                }
            }
        }
        return found;
    }

    struct Pooled
    {
        public GameObject gameObject;
        public float activationTime;        
    }
}
