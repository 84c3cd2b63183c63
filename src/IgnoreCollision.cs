/*
 * Each time the object is enabled, turns off physics contacts between this object's collider and
 * every collider on the ignored GameObject. Nothing happens when ignored is unset.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class IgnoreCollision : MonoBehaviour
{
    /// <summary>
    /// Shared scratch list, filled by GetComponents and cleared after each use.
    /// </summary>
    static List<Collider2D> _colliders = new List<Collider2D>(10);

    public GameObject ignored;

    void OnEnable()
    {
        if (this.ignored == null)
            return;
        Collider2D col = GetComponent<Collider2D>();
        this.ignored.GetComponents<Collider2D>(_colliders);
        for (int i = 0; i < _colliders.Count; ++i)
        {
            Physics2D.IgnoreCollision(col, _colliders[i]);
        }
        _colliders.Clear();
    }
     
}
