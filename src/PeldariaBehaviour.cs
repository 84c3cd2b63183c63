/*
 * Base behaviour that keeps every instance implementing IListener in a static doubly linked list,
 * newest first, which Listener walks. It splits startup into OnSetup, which runs once, and
 * OnStart, which runs at the first Start while active and again on each later enable. It also
 * provides lookups of named children and siblings.
 */
using UnityEngine;

public class PeldariaBehaviour : MonoBehaviour
{
    static PeldariaBehaviour _firstListener;
    public static PeldariaBehaviour firstListener
    {
        get { return _firstListener; }
    }

    PeldariaBehaviour _prevListener;
    PeldariaBehaviour _nextListener;
    public PeldariaBehaviour nextListener
    {
        get { return _nextListener; }
    }

    bool _started;
    bool _isListener;

    public PeldariaBehaviour()
    {
        _started = false;
        // Decided in the constructor from the runtime type, so any subclass implementing IListener
        // joins the list without extra code.
        _isListener = (this is IListener);
    }

    protected virtual void Awake()
    {
        // Pushes this node at the head, so instances that wake later are visited first.
        if (_isListener)
        {
            _prevListener = null;
            _nextListener = _firstListener;
            if(_nextListener != null)
                _nextListener._prevListener = this;
            _firstListener = this;
        }
    }

    protected virtual void OnEnable()
    {
        // On first activation OnEnable runs before Start, so the _started check keeps OnStart from
        // firing twice; every later re-enable calls it.
        if (_started)
            OnStart();
    }

    protected virtual void Start()
    {
        if (!_started)
        {
            _started = true;
            OnSetup();
            // If the object is inactive at Start, OnStart waits for the next OnEnable.
            if(this.gameObject.activeInHierarchy)
                OnStart();
        }
    }

    protected virtual void OnSetup()
    {
    }

    protected virtual void OnStart()
    {
    }

    protected virtual void OnDestroy()
    {
        // Unlinks this node by joining its neighbours; removing the head moves firstListener to
        // the next node.
        if (_isListener)
        {
            if (_nextListener != null)
                _nextListener._prevListener = _prevListener;
            if (_prevListener != null)
                _prevListener._nextListener = _nextListener;
            else
                _firstListener = _nextListener;
            _nextListener = null;
            _prevListener = null;
        }
    }

    public GameObject GetChild(string path)
    {
        Transform child = gameObject.transform.Find(path);
        if (child == null)
            return null;
        return child.gameObject;
    }

    public GameObject GetSibling(string path)
    {
        // Requires a parent; on a root object transform.parent is null.
        Transform sibling = this.gameObject.transform.parent.Find(path);
        if (sibling == null)
            return null;
        return sibling.gameObject;
    }

    public T GetChildComponent<T>(string path) where T : class
    {
        GameObject child = GetChild(path);
        if (child == null)
            return null;
        T t = child.GetComponent<T>();
        return t;
    }

    public T GetSiblingComponent<T>(string path) where T : class
    {
        GameObject sibling = GetSibling(path);
        if (sibling == null)
            return null;
        T t = sibling.GetComponent<T>();
        return t;
    }
}
