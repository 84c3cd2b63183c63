/*
 * Runs 2D physics queries (raycasts, circle and box sweeps, area and circle overlaps) and filters
 * the hits by tag and by whether they sit at the start point. Circle overlaps can also be filtered
 * by a view cone and a line-of-sight ray. The *Closest methods return a single Collision or null.
 * The *All and overlap methods reset and refill a shared static result array and return an
 * Enumerator that reads it, keeping one entry per GameObject. Every query uses fixed ten-slot
 * buffers, so a query sees at most ten hits, and a later *All or overlap call overwrites the
 * results that an earlier Enumerator is still reading.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AutoInitialized]
public static class Collisions
{
    /// <summary>
    /// One query result. angle is the unsigned angle in degrees between the query direction and the
    /// collider centre; it stays 0 for casts and area overlaps. distance is also 0 for area
    /// overlaps.
    /// </summary>
    public struct Collision
    {
        public GameObject gameObject;
        public Collider2D collider;
        public float distance;
        public float angle;

        public Collision(GameObject go, Collider2D col, float d, float a)
        {
            this.gameObject = go;
            this.collider = col;
            this.distance = d;
            this.angle = a;
        }
    }

    /// <summary>
    /// Cursor over the first _nbCollision entries of the shared _collisions array. It holds only an
    /// index, so it always sees whatever the latest query wrote. _i counts the entries already
    /// returned, which is why Current reads _i - 1: after the first MoveNext, _i is 1 and Current
    /// is entry 0.
    /// </summary>
    public struct Enumerator
    {
        int _i;

        public Collision Current { get { return _collisions[_i - 1]; } }

        /// <summary>
        /// Returns false once _i reaches the count, so with zero results the first call already
        /// returns false and Current must not be read.
        /// </summary>
        public bool MoveNext()
        {
            if (_i == _nbCollision)
                return false;
            ++_i;
            return true;
        }

        /// <summary>
        /// Rewinds to before the first entry so the same results can be walked again, as long as no
        /// query has run since.
        /// </summary>
        public void Reset()
        {
            _i = 0;
        }
    }

    /// <summary>
    /// Orders nearest first.
    /// </summary>
    public class CompareDistance : IComparer<Collision>
    {
        public int Compare(Collision c1, Collision c2)
        {
            return c1.distance.CompareTo(c2.distance);
        }
    }

    /// <summary>
    /// Orders by the size of the angle, so the entry most closely lined up with the query direction
    /// comes first.
    /// </summary>
    public class CompareAngle : IComparer<Collision>
    {
        public int Compare(Collision c1, Collision c2)
        {
            return Mathf.Abs(c1.angle).CompareTo(Mathf.Abs(c2.angle));
        }
    }

    public enum Sort { BY_DISTANCE, BY_ANGLE }

    /// <summary>
    /// Ten-slot buffers reused by every query. The NonAlloc calls return at most the buffer length
    /// and each returned item is added at most once, which keeps _nbCollision within ten.
    /// </summary>
    static Collider2D[] _colliders = new Collider2D[10];
    static RaycastHit2D[] _hits = new RaycastHit2D[10];
    static Collision[] _collisions = new Collision[10];
    /// <summary>
    /// Number of valid entries at the front of _collisions; each *All or overlap query sets it back
    /// to 0 before filling.
    /// </summary>
    static int _nbCollision = 0;

    static CompareDistance _distanceComparer = new CompareDistance();
    static CompareAngle _angleComparer = new CompareAngle();

    static Enumerator GetEnumerator()
    {
        return new Enumerator();
    }

    /// <summary>
    /// Linear scan of the current results. It lets a GameObject with several colliders be listed
    /// once, keeping its first hit in the order Physics2D returned them.
    /// </summary>
    static bool IsIn(GameObject gameObject)
    {
        for (int i = 0; i < _nbCollision; ++i)
        {
            if (_collisions[i].gameObject == gameObject)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Appends a cast hit with its travel distance; callers have already checked that the
    /// GameObject is not listed.
    /// </summary>
    static void Add(RaycastHit2D hit)
    {
        _collisions[_nbCollision].gameObject = hit.collider.gameObject;
        _collisions[_nbCollision].collider = hit.collider;
        _collisions[_nbCollision].distance = hit.distance;
        _collisions[_nbCollision].angle = 0.0f;
        ++_nbCollision;
    }

    /// <summary>
    /// Appends an area overlap with distance and angle 0, since an area has no origin to measure
    /// from.
    /// </summary>
    static void Add(Collider2D col)
    {
        _collisions[_nbCollision].gameObject = col.gameObject;
        _collisions[_nbCollision].collider = col;
        _collisions[_nbCollision].distance = 0.0f;
        _collisions[_nbCollision].angle = 0.0f;
        ++_nbCollision;
    }

    /// <summary>
    /// Candidate filter for circle overlaps. It measures from origin to the centre of the collider
    /// bounds, applies the optional view cone and line-of-sight check, then either inserts the
    /// GameObject or updates its existing entry.
    /// </summary>
    static void Add(Collider2D col, Vector2 origin, Vector2 direction, float angle, int rayCheckLayers, string[] rayCheckTags, Sort sorting)
    {
        Vector2 pos = col.bounds.center;
        Vector2 dir = pos - origin;
        float ang = 0.0f;
        // With a zero direction no cone is applied and the angle stays 0.
        if (direction != Vector2.zero)
            ang = Vector2.Angle(direction, dir);
        // angle is the full cone width. With angle 90 and direction (1,0), a centre at 60 degrees
        // fails because 60 > 45, while one at 30 degrees passes. An angle of 0 turns the cone off.
        if (angle != 0.0f)
        {
            if (Mathf.Abs(ang) > angle / 2.0f)
                return;
        }
        float dist = dir.magnitude;
        // Line of sight: a ray from origin toward the centre, limited to that distance and
        // filtered by rayCheckLayers and rayCheckTags, must hit this collider first. Hitting a
        // different collider drops the candidate; hitting nothing keeps it. Hits at distance 0 are
        // skipped, since startsInCollider is false. RayCastClosest writes only _hits, so the
        // _colliders array the caller is looping over stays intact.
        if (rayCheckLayers != 0.0f)
        {
            Collision? hitFound = RayCastClosest(rayCheckLayers, rayCheckTags, origin, dir, dist, false);
            if (hitFound.HasValue)
            {
                if (hitFound.Value.collider != col)
                    return;
            }
        }
        // If the GameObject is already listed through another collider, whichever collider scores
        // better under the chosen sort is kept. For example, under BY_DISTANCE a stored 3 is
        // replaced by a new 2 but not by a new 4. In either case the count does not grow.
        for (int i = 0; i < _nbCollision; ++i)
        {
            if (_collisions[i].gameObject == col.gameObject)
            {
                if ((sorting == Sort.BY_DISTANCE && dist < _collisions[i].distance) || (sorting == Sort.BY_ANGLE && Mathf.Abs(ang) < Mathf.Abs(_collisions[i].angle)))
                {
                    _collisions[i].collider = col;
                    _collisions[i].distance = dist;
                    _collisions[i].angle = ang;
                }
                return;
            }
        }

        _collisions[_nbCollision].gameObject = col.gameObject;
        _collisions[_nbCollision].collider = col;
        _collisions[_nbCollision].distance = dist;
        _collisions[_nbCollision].angle = ang;
        ++_nbCollision;
    }

    /// <summary>
    /// Returns the first hit, in Physics2D's result order, that passes the filters, or null if none
    /// does. A null tags array accepts any tag; otherwise the collider must match one of the given
    /// tags.
    /// </summary>
    public static Collision? RayCastClosest(int layers, string[] tags, Vector2 origin, Vector2 direction, float length, bool startsInCollider)
    {
        int found = Physics2D.RaycastNonAlloc(origin, direction, _hits, length, layers);
        for (int i = 0; i < found; ++i)
        {
            // A hit at distance 0 means the collider overlaps the origin; it is skipped unless
            // startsInCollider is true.
            if (!startsInCollider && Mathf.Approximately(_hits[i].distance, 0.0f))
                continue;
            if (tags == null)
            {
                Collision col = new Collision(_hits[i].collider.gameObject, _hits[i].collider, _hits[i].distance, 0.0f);
                return col;
            }
            else
            {
                for (int t = 0; t < tags.Length; ++t)
                {
                    if (_hits[i].collider.CompareTag(tags[t]))
                    {
                        Collision col = new Collision(_hits[i].collider.gameObject, _hits[i].collider, _hits[i].distance, 0.0f);
                        return col;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Applies the same filters as RayCastClosest but collects every accepted hit, one per
    /// GameObject, into the shared results, and returns an Enumerator over them.
    /// </summary>
    public static Enumerator RayCastAll(int layers, string[] tags, Vector2 origin, Vector2 direction, float length, bool startsInCollider)
    {
        _nbCollision = 0;
        int found = Physics2D.RaycastNonAlloc(origin, direction, _hits, length, layers);
        for (int i = 0; i < found; ++i)
        {
            if (!startsInCollider && Mathf.Approximately(_hits[i].distance, 0.0f))
                continue;
            if (!IsIn(_hits[i].collider.gameObject))
            {
                if (tags == null)
                {
                    Add(_hits[i]);
                }
                else
                {
                    for (int t = 0; t < tags.Length; ++t)
                    {
                        if (_hits[i].collider.CompareTag(tags[t]))
                        {
                            Add(_hits[i]);
                            // break stops at the first matching tag so a hit is added only once.
                            break;
                        }
                    }
                }
            }
        }
        return GetEnumerator();
    }

    /// <summary>
    /// Sweeps a circle of the given radius instead of a ray; the filtering matches RayCastClosest.
    /// </summary>
    public static Collision? CircleCastClosest(int layers, string[] tags, Vector2 origin, Vector2 direction, float length, float radius, bool startsInCollider)
    {
        int found = Physics2D.CircleCastNonAlloc(origin, radius, direction, _hits, length, layers);
        for (int i = 0; i < found; ++i)
        {
            if (!startsInCollider && Mathf.Approximately(_hits[i].distance, 0.0f))
                continue;
            if (tags == null)
            {
                Collision col = new Collision(_hits[i].collider.gameObject, _hits[i].collider, _hits[i].distance, 0.0f);
                return col;
            }
            else
            {
                for (int t = 0; t < tags.Length; ++t)
                {
                    if (_hits[i].collider.CompareTag(tags[t]))
                    {
                        Collision col = new Collision(_hits[i].collider.gameObject, _hits[i].collider, _hits[i].distance, 0.0f);
                        return col;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Circle-sweep counterpart of RayCastAll.
    /// </summary>
    public static Enumerator CircleCastAll(int layers, string[] tags, Vector2 origin, Vector2 direction, float length, float radius, bool startsInCollider)
    {
        _nbCollision = 0;
        int found = Physics2D.CircleCastNonAlloc(origin, radius, direction, _hits, length, layers);
        for (int i = 0; i < found; ++i)
        {
            if (!startsInCollider && Mathf.Approximately(_hits[i].distance, 0.0f))
                continue;
            if (!IsIn(_hits[i].collider.gameObject))
            {
                if (tags == null)
                {
                    Add(_hits[i]);
                }
                else
                {
                    for (int t = 0; t < tags.Length; ++t)
                    {
                        if (_hits[i].collider.CompareTag(tags[t]))
                        {
                            Add(_hits[i]);
                            break;
                        }
                    }
                }
            }
        }
        return GetEnumerator();
    }

    /// <summary>
    /// Sweeps an unrotated box of the given size; the filtering matches RayCastClosest.
    /// </summary>
    public static Collision? BoxCastClosest(int layers, string[] tags, Vector2 origin, Vector2 direction, float length, Vector2 size, bool startsInCollider)
    {
        int found = Physics2D.BoxCastNonAlloc(origin, size, 0.0f, direction, _hits, length, layers);
        for (int i = 0; i < found; ++i)
        {
            if (!startsInCollider && Mathf.Approximately(_hits[i].distance, 0.0f))
                continue;
            if (tags == null)
            {
                Collision col = new Collision(_hits[i].collider.gameObject, _hits[i].collider, _hits[i].distance, 0.0f);
                return col;
            }
            else
            {
                for (int t = 0; t < tags.Length; ++t)
                {
                    if (_hits[i].collider.CompareTag(tags[t]))
                    {
                        Collision col = new Collision(_hits[i].collider.gameObject, _hits[i].collider, _hits[i].distance, 0.0f);
                        return col;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Box-sweep counterpart of RayCastAll.
    /// </summary>
    public static Enumerator BoxCastAll(int layers, string[] tags, Vector2 origin, Vector2 direction, float length, Vector2 size, bool startsInCollider)
    {
        _nbCollision = 0;
        int found = Physics2D.BoxCastNonAlloc(origin, size, 0.0f, direction, _hits, length, layers);
        for (int i = 0; i < found; ++i)
        {
            if (!startsInCollider && Mathf.Approximately(_hits[i].distance, 0.0f))
                continue;
            if (!IsIn(_hits[i].collider.gameObject))
            {
                if (tags == null)
                {
                    Add(_hits[i]);
                }
                else
                {
                    for (int t = 0; t < tags.Length; ++t)
                    {
                        if (_hits[i].collider.CompareTag(tags[t]))
                        {
                            Add(_hits[i]);
                            break;
                        }
                    }
                }
            }
        }
        return GetEnumerator();
    }

    /// <summary>
    /// Collects colliders overlapping the rectangle between the two corners, one entry per
    /// GameObject with distance and angle 0. Entries keep the order Physics2D returned and are not
    /// sorted.
    /// </summary>
    public static Enumerator AreaOverlap(int layers, string[] tags, Vector2 min, Vector2 max)
    {
        _nbCollision = 0;
        int found = Physics2D.OverlapAreaNonAlloc(min, max, _colliders, layers);
        for (int i = 0; i < found; ++i)
        {
            if (!IsIn(_colliders[i].gameObject))
            {
                if (tags == null)
                {
                    Add(_colliders[i]);
                }
                else
                {
                    for (int t = 0; t < tags.Length; ++t)
                    {
                        if (_colliders[i].CompareTag(tags[t]))
                        {
                            Add(_colliders[i]);
                            break;
                        }
                    }
                }
            }
        }
        return GetEnumerator();
    }

    /// <summary>
    /// Collects colliders overlapping the circle, filtered by tag and the optional cone. Passing
    /// rayCheckLayers 0 to the candidate Add skips the line-of-sight check.
    /// </summary>
    public static Enumerator CircleOverlapAll(int layers, string[] tags, Vector2 origin, float radius, Vector2 direction = default(Vector2), float angle = 0.0f, Sort sorting = Sort.BY_DISTANCE)
    {
        _nbCollision = 0;
        int found = Physics2D.OverlapCircleNonAlloc(origin, radius, _colliders, layers);
        for (int i = 0; i < found; ++i)
        {
            if (tags == null)
            {
                Add(_colliders[i], origin, direction, angle, 0, null, sorting);
            }
            else
            {
                for (int t = 0; t < tags.Length; ++t)
                {
                    if (_colliders[i].CompareTag(tags[t]))
                    {
                        Add(_colliders[i], origin, direction, angle, 0, null, sorting);
                        break;
                    }
                }
            }
        }
        // BY_DISTANCE always sorts. BY_ANGLE sorts only when both a nonzero angle and a nonzero
        // direction were given; otherwise entries stay in overlap order.
        if (sorting == Sort.BY_DISTANCE)
            Array.Sort(_collisions, 0, _nbCollision, _distanceComparer);
        else if (sorting == Sort.BY_ANGLE)
        {
            if (angle != 0.0f && direction != Vector2.zero)
                Array.Sort(_collisions, 0, _nbCollision, _angleComparer);
        }
        return GetEnumerator();
    }

    /// <summary>
    /// Works like CircleOverlapAll, but each candidate must also pass the line-of-sight ray against
    /// rayCheckLayers and rayCheckTags. Passing rayCheckLayers 0 turns that check off.
    /// </summary>
    public static Enumerator CircleOverlapRayCheckAll(int layers, string[] tags, int rayCheckLayers, string[] rayCheckTags, Vector2 origin, float radius, Vector2 direction = default(Vector2), float angle = 0.0f, Sort sorting = Sort.BY_DISTANCE)
    {
        _nbCollision = 0;
        int found = Physics2D.OverlapCircleNonAlloc(origin, radius, _colliders, layers);
        for (int i = 0; i < found; ++i)
        {
            if (tags == null)
            {
                Add(_colliders[i], origin, direction, angle, rayCheckLayers, rayCheckTags, sorting);
            }
            else
            {
                for (int t = 0; t < tags.Length; ++t)
                {
                    if (_colliders[i].CompareTag(tags[t]))
                    {
                        Add(_colliders[i], origin, direction, angle, rayCheckLayers, rayCheckTags, sorting);
                        break;
                    }
                }
            }
        }
        if (sorting == Sort.BY_DISTANCE)
            Array.Sort(_collisions, 0, _nbCollision, _distanceComparer);
        else if (sorting == Sort.BY_ANGLE)
        {
            if (angle != 0.0f && direction != Vector2.zero)
                Array.Sort(_collisions, 0, _nbCollision, _angleComparer);
        }
        return GetEnumerator();
    }
}
