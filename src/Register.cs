/*
 * Looks up GameObjects by scene build index and name through a static table. A Register component
 * adds its own GameObject in Awake and removes it in OnDestroy. _Register and _Unregister do the
 * same for any object, and RegisterChildren uses them. Adding a second object with the same scene
 * index and name throws, because Dictionary.Add rejects duplicate keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

[AutoInitialized]
public class Register : PeldariaBehaviour
{
    public struct Key : IEquatable<Key>
    {
        public readonly int sceneIndex;
        public readonly string path;

        public Key(int i, string p)
        {
            sceneIndex = i;
            path = p;
        }

        public bool Equals(Key other)
        {
            return other.sceneIndex == sceneIndex && other.path == path;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Key))
                return false;
            Key other = (Key)obj;
            return Equals(other);
        }

        /// <summary>
        /// Combines both fields with the usual 17/23 scheme, consistent with Equals so that equal
        /// keys share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + sceneIndex.GetHashCode();
            hash = hash * 23 + path.GetHashCode();
            return hash;
        }

        public static bool operator==(Key k1, Key k2)
        {
            return k1.Equals(k2);
        }

        public static bool operator!=(Key k1, Key k2)
        {
            return !k1.Equals(k2);
        }
    }

    static Dictionary<Key, UnityEngine.GameObject> _objects = new Dictionary<Key, UnityEngine.GameObject>();

    static private UnityEngine.GameObject Find(int sceneBuildIndex, string objectName)
    {
        Key key = new Key(sceneBuildIndex, objectName);
        UnityEngine.GameObject obj;
        if (_objects.TryGetValue(key, out obj))
            return obj;
        return null;
    }

    static public UnityEngine.GameObject Find(UnityEngine.SceneManagement.Scene scene, string objectName)
    {
        return Find(scene.buildIndex, objectName);
    }

    static public UnityEngine.GameObject FindInActive(string objectName)
    {
        return Find(SceneManager.GetActiveScene(), objectName);
    }

    static public UnityEngine.GameObject FindInMain(string objectName)
    {
        // Uses build index 0 directly, whatever scene currently sits there; FindInGame does the
        // same with index 1.
        return Find(0, objectName);
    }

    static public UnityEngine.GameObject FindInGame(string objectName)
    {
        return Find(1, objectName);
    }

    protected override void Awake()
    {
        base.Awake();
        _objects.Add(new Key(this.gameObject.scene.buildIndex, name), this.gameObject);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The key is rebuilt from the current scene index and name, so both must still match the
        // values used in Awake for the entry to be removed.
        _objects.Remove(new Key(this.gameObject.scene.buildIndex, name));
    }

    static public void _Register(UnityEngine.GameObject obj)
    {
        _objects.Add(new Key(obj.scene.buildIndex, obj.name), obj);
    }

    static public void _Unregister(UnityEngine.GameObject obj)
    {
        _objects.Remove(new Key(obj.scene.buildIndex, obj.name));
    }
}
