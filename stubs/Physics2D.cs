// Stand-in for Unity's 2D physics (Physics2D, Collider2D, BoxCollider2D, CircleCollider2D, Rigidbody2D,
// RaycastHit2D, LayerMask), written from the game's calls.
//
// Layers: a fixed table (LayerMask.NameToLayer / GetMask):
//   0 Default, 1 TransparentFX, 2 Ignore Raycast, 4 Water, 5 UI,
//   8 Body, 9 Character, 10 Floor, 11 Wall, 12 Ladder, 13 Stepable, 14 Ground, 15 Terrain;
//   any other name gets the next free index from 16 on its first use (stable for the run), -1 once all 32 are taken.
//
// Shapes: every collider is an axis-aligned box (BoxCollider2D), a circle (CircleCollider2D), in world space:
// offset through the transform (position, rotation, lossy scale), box size scaled by the lossy scale, circle radius
// by its larger axis. Rotation about z does not turn the box (the game only flips objects about y).
// Queries hit triggers and colliders that contain the start (distance 0), as Unity's defaults do; casts come back
// sorted by distance. IgnoreCollision and IgnoreLayerCollision act on contacts (bodies, triggers), not on queries.
//
// Physics2D.Simulate(step), called by the Engine once per fixed step after FixedUpdate:
//   - a pending MovePosition puts the body there;
//   - otherwise a dynamic body is first pushed out of the solid colliders it sinks into (the shorter way), then gains
//     gravity * gravityScale and moves by its velocity, x then y, stopped (velocity component zeroed) just short of the
//     solid colliders in its way; a kinematic body moves by its velocity freely;
//   - then OnTriggerEnter2D / OnTriggerStay2D / OnTriggerExit2D(Collider2D other) go to both sides of each pair that
//     overlaps (within 0.01, Box2D's contact skin) where one is a trigger and at least one has a Rigidbody2D: to the
//     collider's object, and to its body's object when that is another one.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] _names = new string[32];

        static LayerMask()
        {
            _names[0] = "Default";
            _names[1] = "TransparentFX";
            _names[2] = "Ignore Raycast";
            _names[4] = "Water";
            _names[5] = "UI";
            _names[8] = "Body";
            _names[9] = "Character";
            _names[10] = "Floor";
            _names[11] = "Wall";
            _names[12] = "Ladder";
            _names[13] = "Stepable";
            _names[14] = "Ground";
            _names[15] = "Terrain";
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
                return -1;
            int free = -1;
            for (int i = 0; i < 32; ++i)
            {
                if (_names[i] == layerName)
                    return i;
                if (free < 0 && i >= 16 && _names[i] == null)
                    free = i;
            }
            if (free >= 0)
                _names[free] = layerName;
            return free;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0)
                    mask |= 1 << layer;
            }
            return mask;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

        // World shape as a rounded box: centre, half size of the box part, radius of the rounding.
        internal abstract void Shape(out Vector2 center, out Vector2 half, out float radius);

        public Bounds bounds
        {
            get
            {
                Shape(out Vector2 c, out Vector2 h, out float r);
                return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3((h.x + r) * 2f, (h.y + r) * 2f, 0f));
            }
        }

        internal Vector2 WorldCenter()
        {
            return transform.TransformPoint(offset);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override void Shape(out Vector2 center, out Vector2 half, out float radius)
        {
            Vector3 s = transform.lossyScale;
            center = WorldCenter();
            half = new Vector2(Math.Abs(size.x * s.x) / 2f, Math.Abs(size.y * s.y) / 2f);
            radius = 0f;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override void Shape(out Vector2 center, out Vector2 half, out float r)
        {
            Vector3 s = transform.lossyScale;
            center = WorldCenter();
            half = Vector2.zero;
            r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
        }
    }

    public class Rigidbody2D : Component
    {
        bool _moving;
        Vector2 _target;

        public Vector2 velocity { get; set; }
        public bool isKinematic { get; set; }
        public float gravityScale { get; set; } = 1f;

        public Vector2 position
        {
            get { return transform.position; }
            set { Place(value); }
        }

        // Done at the next physics step.
        public void MovePosition(Vector2 position)
        {
            _moving = true;
            _target = position;
        }

        void Place(Vector2 p)
        {
            transform.position = new Vector3(p.x, p.y, transform.position.z);
        }

        internal void Step(float dt, List<Collider2D> colliders, List<Rigidbody2D> bodies)
        {
            if (_moving)
            {
                _moving = false;
                Place(_target);
                return;
            }
            if (isKinematic)
            {
                Place(position + velocity * dt);
                return;
            }
            PushOut(colliders, bodies);
            velocity += Physics2D.gravity * gravityScale * dt;
            Vector2 v = velocity;
            v.x = Slide(new Vector2(v.x * dt, 0f), colliders, bodies) ? 0f : v.x;
            v.y = Slide(new Vector2(0f, v.y * dt), colliders, bodies) ? 0f : v.y;
            velocity = v;
        }

        // Out of the solids it sinks into, by the shorter way (as bounding boxes).
        void PushOut(List<Collider2D> colliders, List<Rigidbody2D> bodies)
        {
            for (int i = 0; i < colliders.Count; ++i)
            {
                if (colliders[i].isTrigger || bodies[i] != this)
                    continue;
                for (int j = 0; j < colliders.Count; ++j)
                {
                    if (colliders[j].isTrigger || bodies[j] == this || !Physics2D.Contacts(colliders[i], colliders[j]))
                        continue;
                    colliders[i].Shape(out Vector2 c, out Vector2 h, out float r);
                    colliders[j].Shape(out Vector2 oc, out Vector2 oh, out float or);
                    if (Physics2D.Separation(c, oc, h + oh, r + or) >= 0f)
                        continue;
                    Vector2 d = c - oc;
                    float px = h.x + oh.x + r + or - Math.Abs(d.x);
                    float py = h.y + oh.y + r + or - Math.Abs(d.y);
                    if (px < py)
                        Place(position + new Vector2(d.x < 0f ? -px - Physics2D.skin : px + Physics2D.skin, 0f));
                    else
                        Place(position + new Vector2(0f, d.y < 0f ? -py - Physics2D.skin : py + Physics2D.skin));
                }
            }
        }

        // Moves by delta up to the first solid in the way (colliders[i] belongs to bodies[i]); true when stopped.
        bool Slide(Vector2 delta, List<Collider2D> colliders, List<Rigidbody2D> bodies)
        {
            float length = delta.magnitude;
            if (length == 0f)
                return false;
            Vector2 dir = delta / length;
            float free = length;
            bool blocked = false;
            for (int i = 0; i < colliders.Count; ++i)
            {
                Collider2D own = colliders[i];
                if (own.isTrigger || bodies[i] != this)
                    continue;
                own.Shape(out Vector2 c, out Vector2 h, out float r);
                for (int j = 0; j < colliders.Count; ++j)
                {
                    Collider2D other = colliders[j];
                    if (other.isTrigger || bodies[j] == this || !Physics2D.Contacts(own, other))
                        continue;
                    other.Shape(out Vector2 oc, out Vector2 oh, out float or);
                    if (Physics2D.Separation(c, oc, h + oh, r + or) < 0f)
                        continue; // still inside (pushed out along the other axis)
                    if (Physics2D.Cast(c, dir, free, oc, h + oh, r + or, out float t))
                    {
                        free = Math.Max(0f, t - Physics2D.skin);
                        blocked = true;
                    }
                }
            }
            Place(position + dir * free);
            return blocked;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        internal const float skin = 0.001f;
        const float triggerMargin = 0.01f;

        static readonly HashSet<long> _ignoredPairs = new HashSet<long>();
        static readonly int[] _ignoredLayers = new int[32];
        static List<(Collider2D, Collider2D)> _triggerPairs = new List<(Collider2D, Collider2D)>();
        static readonly List<RaycastHit2D> _found = new List<RaycastHit2D>();

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        /*
         * Queries
         */
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return CastAll(origin, direction, Vector2.zero, 0f, results, distance, layerMask);
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return CastAll(origin, direction, Vector2.zero, radius, results, distance, layerMask);
        }

        // A turned box is cast as the upright box around it.
        public static int BoxCastNonAlloc(Vector2 origin, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            float cos = Math.Abs(Mathf.Cos(angle * Mathf.Deg2Rad)), sin = Math.Abs(Mathf.Sin(angle * Mathf.Deg2Rad));
            Vector2 half = new Vector2(Math.Abs(size.x) / 2f, Math.Abs(size.y) / 2f);
            half = new Vector2(cos * half.x + sin * half.y, sin * half.x + cos * half.y);
            return CastAll(origin, direction, half, 0f, results, distance, layerMask);
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            return OverlapAll(point, Vector2.zero, radius, results, layerMask);
        }

        public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            Vector2 center = (pointA + pointB) / 2f;
            Vector2 half = new Vector2(Math.Abs(pointA.x - pointB.x) / 2f, Math.Abs(pointA.y - pointB.y) / 2f);
            return OverlapAll(center, half, 0f, results, layerMask);
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            if (ignore)
                _ignoredPairs.Add(Key(collider1, collider2));
            else
                _ignoredPairs.Remove(Key(collider1, collider2));
        }

        // Host side: the project's layer collision matrix (all layers meet until told otherwise).
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                _ignoredLayers[layer1] |= 1 << layer2;
                _ignoredLayers[layer2] |= 1 << layer1;
            }
            else
            {
                _ignoredLayers[layer1] &= ~(1 << layer2);
                _ignoredLayers[layer2] &= ~(1 << layer1);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return (_ignoredLayers[layer1] & (1 << layer2)) != 0;
        }

        static int CastAll(Vector2 origin, Vector2 direction, Vector2 half, float radius, RaycastHit2D[] results, float distance, int layerMask)
        {
            Vector2 dir = direction.normalized;
            _found.Clear();
            foreach (Collider2D col in Enabled())
            {
                if ((layerMask & (1 << col.gameObject.layer)) == 0)
                    continue;
                col.Shape(out Vector2 c, out Vector2 h, out float r);
                float t;
                if (Separation(origin, c, half + h, radius + r) < 0f)
                    t = 0f;
                else if (!Cast(origin, dir, distance, c, half + h, radius + r, out t))
                    continue;
                _found.Add(new RaycastHit2D { collider = col, distance = t });
            }
            int n = 0;
            foreach (RaycastHit2D hit in _found.OrderBy(h => h.distance))
            {
                if (n == results.Length)
                    break;
                results[n++] = hit;
            }
            return n;
        }

        static int OverlapAll(Vector2 center, Vector2 half, float radius, Collider2D[] results, int layerMask)
        {
            int n = 0;
            foreach (Collider2D col in Enabled())
            {
                if (n == results.Length)
                    break;
                if ((layerMask & (1 << col.gameObject.layer)) == 0)
                    continue;
                col.Shape(out Vector2 c, out Vector2 h, out float r);
                if (Separation(center, c, half + h, radius + r) < 0f)
                    results[n++] = col;
            }
            return n;
        }

        static List<Collider2D> Enabled()
        {
            List<Collider2D> list = new List<Collider2D>();
            foreach (Collider2D col in Engine.Live<Collider2D>())
            {
                if (col.isActiveAndEnabled)
                    list.Add(col);
            }
            return list;
        }

        /*
         * Geometry. A rounded box is the set of points within `radius` of the box `center` +/- `half`;
         * sweeping one rounded box against another is a ray against their sum.
         */

        // Distance from the point p to the rounded box (negative inside).
        internal static float Separation(Vector2 p, Vector2 center, Vector2 half, float radius)
        {
            float gx = Math.Abs(p.x - center.x) - half.x;
            float gy = Math.Abs(p.y - center.y) - half.y;
            if (gx < 0f && gy < 0f)
                return Math.Max(gx, gy) - radius;
            float ox = Math.Max(gx, 0f), oy = Math.Max(gy, 0f);
            return (float)Math.Sqrt(ox * ox + oy * oy) - radius;
        }

        // First distance along the unit dir (within length) where the ray from o enters the rounded box.
        internal static bool Cast(Vector2 o, Vector2 dir, float length, Vector2 center, Vector2 half, float radius, out float t)
        {
            t = 0f;
            if (dir == Vector2.zero)
                return false;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            if (!Slab(o.x, dir.x, center.x, half.x + radius, ref tmin, ref tmax) || !Slab(o.y, dir.y, center.y, half.y + radius, ref tmin, ref tmax))
                return false;
            if (tmax <= 0f || tmin >= tmax)
                return false;
            t = Math.Max(tmin, 0f);
            Vector2 q = o + dir * t - center;
            if (radius > 0f && Math.Abs(q.x) > half.x && Math.Abs(q.y) > half.y)
            {
                // Entering by a corner: hit its rounding circle.
                Vector2 corner = center + new Vector2(Math.Sign(q.x) * half.x, Math.Sign(q.y) * half.y);
                Vector2 m = o - corner;
                float b = Vector2.Dot(m, dir);
                float cc = m.sqrMagnitude - radius * radius;
                float disc = b * b - cc;
                if (disc < 0f || (cc > 0f && b > 0f))
                    return false;
                t = Math.Max(-b - (float)Math.Sqrt(disc), 0f);
            }
            return t <= length;
        }

        static bool Slab(float o, float d, float c, float h, ref float tmin, ref float tmax)
        {
            if (Math.Abs(d) < 1e-9f)
                return Math.Abs(o - c) < h;
            float t1 = (c - h - o) / d, t2 = (c + h - o) / d;
            tmin = Math.Max(tmin, Math.Min(t1, t2));
            tmax = Math.Min(tmax, Math.Max(t1, t2));
            return true;
        }

        /*
         * Contacts
         */
        static long Key(Collider2D a, Collider2D b)
        {
            int i = a.GetInstanceID(), j = b.GetInstanceID();
            return i < j ? ((long)i << 32) | (uint)j : ((long)j << 32) | (uint)i;
        }

        // Whether these two colliders may touch (layer matrix and IgnoreCollision).
        internal static bool Contacts(Collider2D a, Collider2D b)
        {
            return !GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) && !_ignoredPairs.Contains(Key(a, b));
        }

        // One fixed step: bodies move, then trigger messages.
        internal static void Simulate(float step)
        {
            List<Collider2D> colliders = Enabled();
            List<Rigidbody2D> bodies = colliders.ConvertAll(c => c.attachedRigidbody);
            foreach (Rigidbody2D body in Engine.Live<Rigidbody2D>())
            {
                if (body.gameObject.activeInHierarchy)
                    body.Step(step, colliders, bodies);
            }

            int n = colliders.Count;
            Vector2[] centers = new Vector2[n], halves = new Vector2[n];
            float[] radii = new float[n];
            for (int i = 0; i < n; ++i)
                colliders[i].Shape(out centers[i], out halves[i], out radii[i]);

            List<(Collider2D, Collider2D)> pairs = new List<(Collider2D, Collider2D)>();
            HashSet<long> keys = new HashSet<long>();
            for (int i = 0; i < n; ++i)
            {
                for (int j = i + 1; j < n; ++j)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if ((!a.isTrigger && !b.isTrigger) || (bodies[i] == null && bodies[j] == null) || bodies[i] == bodies[j])
                        continue;
                    if (Separation(centers[i], centers[j], halves[i] + halves[j], radii[i] + radii[j]) >= triggerMargin || !Contacts(a, b))
                        continue;
                    pairs.Add((a, b));
                    keys.Add(Key(a, b));
                }
            }

            HashSet<long> previous = new HashSet<long>();
            foreach ((Collider2D a, Collider2D b) in _triggerPairs)
                previous.Add(Key(a, b));
            List<(Collider2D, Collider2D)> ended = _triggerPairs.FindAll(p => !keys.Contains(Key(p.Item1, p.Item2)));
            _triggerPairs = pairs;

            foreach ((Collider2D a, Collider2D b) in pairs)
                Notify(previous.Contains(Key(a, b)) ? "OnTriggerStay2D" : "OnTriggerEnter2D", a, b);
            foreach ((Collider2D a, Collider2D b) in ended)
                Notify("OnTriggerExit2D", a, b);
        }

        static void Notify(string message, Collider2D a, Collider2D b)
        {
            Tell(message, a, b);
            Tell(message, b, a);
        }

        static void Tell(string message, Collider2D to, Collider2D other)
        {
            if (to == null)
                return;
            to.gameObject.Send(message, other);
            Rigidbody2D body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject)
                body.gameObject.Send(message, other);
        }

        // Host side: forget contacts and settings between runs (Engine.Reset).
        internal static void Reset()
        {
            _ignoredPairs.Clear();
            Array.Clear(_ignoredLayers, 0, _ignoredLayers.Length);
            _triggerPairs.Clear();
            gravity = new Vector2(0f, -9.81f);
        }
    }
}
