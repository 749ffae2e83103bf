// Stand-in for the game engine: colliders, ray casts, the character controller, rigid bodies (gravity until they
// rest on a collider below) and the navigation agent (walks straight to its destination).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point, normal;
        public float distance;
        public Transform transform
        {
            get
            {
                if (collider == null) return null;
                Rigidbody rb = collider.gameObject.GetComponentInParent<Rigidbody>();
                return rb != null ? rb.transform : collider.transform;
            }
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        internal bool Usable => enabled && !destroyed && gameObject.activeInHierarchy;
        // Distance along the ray to where it enters the collider (the ray starting inside does not hit); normal there.
        internal abstract bool Intersect(Ray ray, out float t, out Vector3 normal);
        // The point of the collider nearest to p (p itself when inside).
        internal abstract Vector3 Closest(Vector3 p);
        internal abstract float Extent { get; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero, size = Vector3.one;
        internal override float Extent { get { Vector3 s = Vector3.Scale(size, transform.lossyScale); return Mathf.Abs(s.y) / 2; } }
        internal override bool Intersect(Ray ray, out float t, out Vector3 normal)
        {
            Transform tr = transform;
            Vector3 o = tr.InverseTransformPoint(ray.origin) - center;
            Vector3 d = tr.InverseTransformPoint(ray.origin + ray.direction) - center - o;
            Vector3 h = size / 2;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1; float sign = 0;
            t = 0; normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f) { if (o[i] < -h[i] || o[i] > h[i]) return false; continue; }
                float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
                float s = -1;
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; s = 1; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0) return false;
            t = tmin;
            Vector3 n = Vector3.zero; n[axis] = sign;
            normal = tr.TransformDirection(n).normalized;
            return true;
        }
        internal override Vector3 Closest(Vector3 p)
        {
            Transform tr = transform;
            Vector3 l = tr.InverseTransformPoint(p) - center, h = size / 2;
            for (int i = 0; i < 3; i++) l[i] = Mathf.Clamp(l[i], -Math.Abs(h[i]), Math.Abs(h[i]));
            return tr.TransformPoint(l + center);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
        internal override float Extent => WorldRadius;
        internal override bool Intersect(Ray ray, out float t, out Vector3 normal) => Physics.RaySphere(ray, WorldCenter, WorldRadius, out t, out normal);
        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 c = WorldCenter, d = p - c; float r = WorldRadius;
            return d.magnitude <= r ? p : c + d.normalized * r;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        internal virtual int Axis => direction;
        internal void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            Transform tr = transform;
            Vector3 s = tr.lossyScale;
            int ax = Axis;
            float sa = Math.Abs(s[ax]), so = 0;
            for (int i = 0; i < 3; i++) if (i != ax) so = Math.Max(so, Math.Abs(s[i]));
            r = radius * so;
            float half = Math.Max(height * sa / 2 - r, 0);
            Vector3 axis = Vector3.zero; axis[ax] = 1;
            Vector3 c = tr.TransformPoint(center), dir = tr.TransformDirection(axis).normalized;
            a = c - dir * half; b = c + dir * half;
        }
        internal override float Extent { get { Segment(out Vector3 a, out Vector3 b, out float r); return Math.Abs(a.y - b.y) / 2 + r; } }
        internal override bool Intersect(Ray ray, out float t, out Vector3 normal)
        {
            Segment(out Vector3 a, out Vector3 b, out float r);
            return Physics.RayCapsule(ray, a, b, r, out t, out normal);
        }
        internal override Vector3 Closest(Vector3 p)
        {
            Segment(out Vector3 a, out Vector3 b, out float r);
            Vector3 c = Physics.ClosestOnSegment(a, b, p), d = p - c;
            return d.magnitude <= r ? p : c + d.normalized * r;
        }
    }

    public class CharacterController : CapsuleCollider
    {
        public float stepOffset = 0.3f;
        [NonSerialized] bool grounded;
        [NonSerialized] Vector3 vel;
        [NonSerialized] HashSet<Collider> inside = new HashSet<Collider>();
        public CharacterController() { center = new Vector3(0, 0, 0); radius = 0.5f; height = 2f; }
        internal override int Axis => 1;
        public bool isGrounded => grounded;
        public Vector3 velocity => vel;

        bool Solid(Collider c) => c != this && c.Usable && !c.isTrigger && c.transform.root != transform.root;

        // A step is blocked when it goes deeper into a solid collider; one that leaves an overlap is allowed.
        bool Blocked(Vector3 offset)
        {
            foreach (Collider c in Physics.All())
                if (Solid(c) && Depth(c, offset) > Math.Max(0, Depth(c, Vector3.zero))) return true;
            return false;
        }

        // How far the controller, moved by offset, reaches into c (squared; not above zero when clear of it).
        float Depth(Collider c, Vector3 offset)
        {
            Segment(out Vector3 a, out Vector3 b, out float r);
            a += offset + Vector3.up * stepOffset; b += offset;
            if (a.y > b.y) a = b;
            float depth = float.NegativeInfinity;
            for (int i = 0; i <= 4; i++)
            {
                Vector3 p = Vector3.Lerp(a, b, i / 4f);
                depth = Math.Max(depth, r * r * 0.98f - (c.Closest(p) - p).sqrMagnitude);
            }
            return depth;
        }

        public CollisionFlags Move(Vector3 motion)
        {
            Transform tr = transform;
            Vector3 start = tr.position, offset = Vector3.zero;
            CollisionFlags flags = CollisionFlags.None;
            Vector3 h = new Vector3(motion.x, 0, motion.z);
            if (h.sqrMagnitude > 0)
            {
                // When the full horizontal step is blocked, only the x part and then the z part
                // are tried, and if both are blocked the controller does not move sideways at all;
                // Unity's Move slides along the blocking surface instead.
                if (!Blocked(h)) offset = h;
                else
                {
                    flags |= CollisionFlags.Sides;
                    if (motion.x != 0 && !Blocked(new Vector3(motion.x, 0, 0))) offset = new Vector3(motion.x, 0, 0);
                    else if (motion.z != 0 && !Blocked(new Vector3(0, 0, motion.z))) offset = new Vector3(0, 0, motion.z);
                }
            }
            Segment(out Vector3 a, out Vector3 b, out float r);
            Vector3 mid = (a + b) / 2 + offset;
            float halfH = (b - a).magnitude / 2 + r, bottom = mid.y - halfH;
            float dy = motion.y;
            grounded = false;
            float down = halfH + Math.Max(0, -dy) + stepOffset;
            if (Physics.Cast(new Ray(mid, Vector3.down), down, Solid, out RaycastHit g))
            {
                float groundY = mid.y - g.distance;
                if (dy <= 0 && bottom + dy <= groundY + 0.01f) { dy = groundY - bottom; grounded = true; flags |= CollisionFlags.Below; }
                else if (dy > 0 && bottom < groundY) dy = Math.Max(dy, groundY - bottom);
            }
            if (dy > 0 && Physics.Cast(new Ray(mid, Vector3.up), halfH + dy, Solid, out RaycastHit c))
            {
                float ceiling = mid.y + c.distance, top = mid.y + halfH;
                if (top + dy > ceiling) { dy = Math.Max(0, ceiling - top); flags |= CollisionFlags.Above; }
            }
            offset.y = dy;
            tr.position = start + offset;
            vel = Time.deltaTime > 0 ? offset / Time.deltaTime : Vector3.zero;
            Triggers();
            return flags;
        }

        internal void Triggers()
        {
            Segment(out Vector3 a, out Vector3 b, out float r);
            var now = new HashSet<Collider>();
            foreach (Collider c in Physics.All())
            {
                if (!c.isTrigger || !c.Usable || c.transform.root == transform.root) continue;
                for (int i = 0; i <= 4; i++)
                {
                    Vector3 p = Vector3.Lerp(a, b, i / 4f);
                    if ((c.Closest(p) - p).sqrMagnitude <= r * r) { now.Add(c); break; }
                }
            }
            // Only newly entered triggers are reported here and nothing is sent when an overlap
            // ends, whereas Unity also sends OnTriggerExit.
            foreach (Collider c in now)
                if (!inside.Contains(c))
                {
                    EngineHost.SendTrigger(c.gameObject, this);
                    if (Object.Alive(this)) EngineHost.SendTrigger(gameObject, c);
                }
            inside = now;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true, isKinematic;
        [NonSerialized] internal bool resting;

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(Vector3 force, ForceMode mode)
        {
            float dt = Time.fixedDeltaTime;
            // Force and Impulse are not divided by any mass here, since the stub has none; Unity
            // divides them by Rigidbody.mass, so the two agree only for a mass of 1.
            velocity += mode == ForceMode.Force || mode == ForceMode.Acceleration ? force * dt : force;
            resting = false;
        }

        internal void Step(float dt)
        {
            if (isKinematic || resting) return;
            if (useGravity) velocity += Physics.gravity * dt;
            Vector3 move = velocity * dt;
            float dist = move.magnitude;
            if (dist < 1e-7f) return;
            Collider own = GetComponent<Collider>();
            float ext = own != null ? Math.Max(own.Extent, 0.01f) : 0.05f;
            Transform root = transform.root;
            // Collision is found with one ray from the pivot along the motion, padded by the
            // collider's half height, so the body's sides can pass through colliders that Unity's
            // solver would stop.
            if (Physics.Cast(new Ray(transform.position, move), dist + ext, c => c.Usable && !c.isTrigger && c.transform.root != root, out RaycastHit hit))
            {
                transform.position = hit.point + hit.normal * ext;
                if (hit.normal.y > 0.5f) { velocity = Vector3.zero; resting = true; }
                else velocity = (velocity - hit.normal * Vector3.Dot(velocity, hit.normal)) * 0.5f;
            }
            else transform.position += move;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        internal static List<Collider> All()
        {
            var l = new List<Collider>();
            foreach (GameObject go in EngineHost.objects)
                foreach (Component c in go.components) if (c is Collider col) l.Add(col);
            return l;
        }

        public static RaycastHit[] RaycastAll(Ray ray) => RaycastAll(ray, Mathf.Infinity, DefaultRaycastLayers);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => RaycastAll(ray, maxDistance, DefaultRaycastLayers);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => Hits(ray, maxDistance, c => c.Usable && (layerMask & (1 << c.gameObject.layer)) != 0).ToArray();


        static List<RaycastHit> Hits(Ray ray, float maxDistance, Func<Collider, bool> filter)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in All())
                if (filter(c) && c.Intersect(ray, out float t, out Vector3 n) && t <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = t, point = ray.GetPoint(t), normal = n });
            return hits;
        }

        // The nearest hit among the colliders the filter accepts.
        internal static bool Cast(Ray ray, float maxDistance, Func<Collider, bool> filter, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            bool any = false;
            foreach (RaycastHit h in Hits(ray, maxDistance, filter))
                if (!any || h.distance < hit.distance) { hit = h; any = true; }
            return any;
        }

        internal static bool RaySphere(Ray ray, Vector3 c, float r, out float t, out Vector3 normal)
        {
            t = 0; normal = Vector3.zero;
            Vector3 m = ray.origin - c;
            float b = Vector3.Dot(m, ray.direction), cc = Vector3.Dot(m, m) - r * r;
            if (cc < 0) return false;
            float disc = b * b - cc;
            if (disc < 0 || b > 0) return false;
            t = -b - Mathf.Sqrt(disc);
            normal = (ray.GetPoint(t) - c).normalized;
            return true;
        }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l = ab.sqrMagnitude;
            return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        internal static bool RayCapsule(Ray ray, Vector3 a, Vector3 b, float r, out float t, out Vector3 normal)
        {
            t = float.PositiveInfinity; normal = Vector3.zero;
            if ((ClosestOnSegment(a, b, ray.origin) - ray.origin).sqrMagnitude < r * r) return false;
            Vector3 ab = b - a; float len = ab.magnitude;
            if (len > 1e-6f)
            {
                Vector3 ax = ab / len, m = ray.origin - a, d = ray.direction;
                Vector3 w = m - ax * Vector3.Dot(m, ax), v = d - ax * Vector3.Dot(d, ax);
                float A = Vector3.Dot(v, v), B = 2 * Vector3.Dot(w, v), C = Vector3.Dot(w, w) - r * r;
                float disc = B * B - 4 * A * C;
                if (A > 1e-12f && disc >= 0)
                {
                    float tc = (-B - Mathf.Sqrt(disc)) / (2 * A);
                    float s = Vector3.Dot(m + d * tc, ax);
                    if (tc >= 0 && s >= 0 && s <= len) t = tc;
                }
            }
            if (RaySphere(ray, a, r, out float t1, out Vector3 _) && t1 < t) t = t1;
            if (RaySphere(ray, b, r, out float t2, out Vector3 _) && t2 < t) t = t2;
            if (float.IsPositiveInfinity(t)) return false;
            Vector3 p = ray.GetPoint(t);
            normal = (p - ClosestOnSegment(a, b, p)).normalized;
            return true;
        }

        internal static void Simulate(float dt)
        {
            foreach (GameObject go in EngineHost.objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                Rigidbody rb = go.GetComponent<Rigidbody>();
                if (rb == null) continue;
                bool nested = false;
                for (Transform p = go.transform.parentT; p != null && !nested; p = p.parentT)
                {
                    Rigidbody pr = p.gameObject.GetComponent<Rigidbody>();
                    nested = pr != null && !pr.isKinematic;
                }
                if (!nested) rb.Step(dt);
            }
            // Trigger entry for every controller, however it was moved (the network moves remote players).
            foreach (Collider c in All()) if (c is CharacterController cc && c.Usable) cc.Triggers();
        }
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        [NonSerialized] Vector3 dest;
        [NonSerialized] bool hasDest;
        public bool isStopped { get; set; }
        public Vector3 destination { get => hasDest ? dest : transform.position; set => SetDestination(value); }
        /// <summary>
        /// Measured as the straight horizontal distance to the destination; Unity gives the
        /// remaining length along the computed path.
        /// </summary>
        public float remainingDistance => hasDest ? Flat(dest - transform.position).magnitude : 0f;
        /// <summary>
        /// Always accepted and returns true; Unity returns false when the destination cannot be
        /// requested, as when the agent is not on a NavMesh.
        /// </summary>
        public bool SetDestination(Vector3 target) { dest = target; hasDest = true; return true; }
        public void Stop() => isStopped = true;
        public void Resume() => isStopped = false;
        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0, v.z);

        internal static void Tick(float dt)
        {
            foreach (GameObject go in EngineHost.objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                NavMeshAgent a = go.GetComponent<NavMeshAgent>();
                if (a == null || !a.enabled) continue;
                if (a.isStopped || !a.hasDest) continue;
                Vector3 pos = a.transform.position, to = Flat(a.dest - pos);
                float left = to.magnitude;
                if (left <= 1e-4f) continue;
                // Moves at full speed from the first frame and only in x and z, keeping its
                // height; Unity accelerates toward speed and follows the NavMesh surface.
                Vector3 step = to.normalized * Math.Min(a.speed * dt, left);
                a.transform.position = pos + step;
                // The agent faces its heading at once; Unity turns it at angularSpeed.
                a.transform.rotation = Quaternion.LookRotation(to);
            }
        }
    }
}
