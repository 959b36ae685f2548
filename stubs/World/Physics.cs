// Stand-in for the game engine (not the engine's code): colliders, character controller, rigidbody, raycasts, triggers.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    [System.Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
    [System.Flags]
    public enum MeshColliderCookingOptions { None = 0, CookForFasterSimulation = 2, EnableMeshCleaning = 4, WeldColocatedVertices = 8, UseFastMidphase = 16 }

    [System.Serializable]
    public struct LayerMask
    {
        [SerializeField] private int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int value) => new LayerMask { m_Mask = value };
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        // World-space axis-aligned box around the collider.
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // Ray (or sphere of radius r) along unit d: distance to the first surface and the world normal there.
        internal virtual bool RayTest(Vector3 o, Vector3 d, float r, out float t, out Vector3 n)
        {
            var b = bounds;
            // Growing the box by r gives square edges and corners, so near them a sphere cast here
            // hits where Unity's exact sphere sweep would still pass by.
            b.extents += Vector3.one * r;
            return Physics.RayBox(o, d, b.min, b.max, false, out t, out n);
        }

        internal Vector3 LocalDir(Vector3 d) => Physics.Div(Quaternion.Inverse(transform.rotation) * d, transform.lossyScale);
        internal Vector3 ToLocal(Vector3 p) => LocalDir(p - transform.position);
        internal Vector3 NormalToWorld(Vector3 n) => (transform.rotation * Physics.Div(n, transform.lossyScale)).normalized;

        // World box around a local-space box.
        internal Bounds WorldBox(Vector3 min, Vector3 max)
        {
            Vector3 s = transform.lossyScale, p = transform.position;
            var q = transform.rotation;
            if (q.x == 0 && q.y == 0 && q.z == 0)
                return new Bounds(p + Vector3.Scale(min + max, s) * 0.5f, Physics.Abs(Vector3.Scale(max - min, s)));
            var w = new Bounds(p + q * Vector3.Scale(min, s), Vector3.zero);
            for (int i = 1; i < 8; i++)
                w.Encapsulate(p + q * Vector3.Scale(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z), s));
            return w;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        public override Bounds bounds => WorldBox(m_Center - m_Size * 0.5f, m_Center + m_Size * 0.5f);

        internal override bool RayTest(Vector3 o, Vector3 d, float r, out float t, out Vector3 n)
        {
            Vector3 h = Physics.Abs(m_Size * 0.5f) + Physics.Abs(Physics.Div(Vector3.one * r, transform.lossyScale));
            bool hit = Physics.RayBox(ToLocal(o), LocalDir(d), m_Center - h, m_Center + h, false, out t, out n);
            n = hit ? NormalToWorld(n) : n;
            return hit;
        }
    }

    public class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_Mesh;
        [SerializeField] private bool m_Convex;
        [SerializeField] private MeshColliderCookingOptions m_CookingOptions = (MeshColliderCookingOptions)30;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        public bool convex { get => m_Convex; set => m_Convex = value; }
        public MeshColliderCookingOptions cookingOptions { get => m_CookingOptions; set => m_CookingOptions = value; }
        public override Bounds bounds => m_Mesh == null ? base.bounds : WorldBox(m_Mesh.bounds.min, m_Mesh.bounds.max);

        // Against the mesh's triangles (either side); the normal faces the ray. The radius is not used.
        internal override bool RayTest(Vector3 o, Vector3 d, float r, out float t, out Vector3 n)
        {
            // Unity's raycasts miss a mesh collider's back faces and its sphere casts use the
            // radius; here both faces count and a sphere cast acts as a thin ray.
            t = float.PositiveInfinity; n = default;
            if (m_Mesh == null || m_Mesh.m_Vertices == null || m_Mesh.m_Triangles == null) return false;
            Vector3 lo = ToLocal(o), ld = LocalDir(d);
            var mb = m_Mesh.bounds;
            mb.extents += Vector3.one * 1e-4f;
            if (!Physics.RayBox(lo, ld, mb.min, mb.max, true, out _, out _)) return false;
            var v = m_Mesh.m_Vertices;
            var tri = m_Mesh.m_Triangles;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a;
                Vector3 p = Vector3.Cross(ld, e2);
                float det = Vector3.Dot(e1, p);
                if (System.Math.Abs(det) < 1e-12f) continue;
                Vector3 s = lo - a, q = Vector3.Cross(s, e1);
                float u = Vector3.Dot(s, p) / det, w = Vector3.Dot(ld, q) / det, dist = Vector3.Dot(e2, q) / det;
                if (u < 0 || w < 0 || u + w > 1 || dist < 0 || dist >= t) continue;
                t = dist;
                n = Vector3.Cross(e1, e2);
            }
            if (float.IsInfinity(t)) return false;
            n = NormalToWorld(n);
            if (Vector3.Dot(n, d) > 0) n = -n;
            return true;
        }
    }

    public class CharacterController : Collider
    {
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_StepOffset = 0.3f;
        [SerializeField] private Vector3 m_Center;
        public float height { get => m_Height; set => m_Height = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        public override Bounds bounds
        {
            get
            {
                Vector3 s = Physics.Abs(transform.lossyScale);
                return new Bounds(transform.position + Vector3.Scale(m_Center, transform.lossyScale),
                    Vector3.Scale(new Vector3(2 * m_Radius, Mathf.Max(m_Height, 2 * m_Radius), 2 * m_Radius), s));
            }
        }

        // Plain box sweep against the boxes of solid colliders (not its own hierarchy nor concave
        // MeshColliders): up out of a box sunk in by up to half its height, then y, x, z one at a time;
        // a blocked sideways move climbs a step of up to stepOffset.
        public CollisionFlags Move(Vector3 motion)
        {
            // Unity sweeps the capsule against the colliders' true shapes, concave mesh colliders
            // included, and applies slopeLimit and skinWidth; here an axis-aligned box meets only
            // the other colliders' bounding boxes.
            var solids = new List<Bounds>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c != this && c.enabled && !c.isTrigger && !(c is MeshCollider m && !m.convex) && !Physics.Within(c.transform, transform))
                    solids.Add(c.bounds);
            var b = bounds;
            var start = b.center;
            foreach (var o in solids)
                if (Physics.Overlap(b, o) && o.max.y - b.min.y <= b.extents.y + 1e-3f)
                    b.center += new Vector3(0, o.max.y - b.min.y, 0);

            var flags = CollisionFlags.None;
            float dy = Sweep(solids, b, 1, motion.y);
            if (dy != motion.y) flags |= motion.y < 0 ? CollisionFlags.Below : CollisionFlags.Above;
            b.center += new Vector3(0, dy, 0);
            for (int a = 0; a < 3; a += 2)
            {
                float want = motion[a], got = Sweep(solids, b, a, want);
                var step = Vector3.zero;
                if (got != want && m_StepOffset > 0)
                {
                    var raised = b;
                    raised.center += new Vector3(0, Sweep(solids, b, 1, m_StepOffset), 0);
                    float got2 = Sweep(solids, raised, a, want);
                    if (System.Math.Abs(got2) > System.Math.Abs(got) + 1e-5f)
                    {
                        raised.center += Physics.Axis(a, got2);
                        raised.center += new Vector3(0, Sweep(solids, raised, 1, -m_StepOffset), 0);
                        step = raised.center - b.center - Physics.Axis(a, got2);
                        got = got2;
                    }
                }
                if (got != want) flags |= CollisionFlags.Sides;
                b.center += Physics.Axis(a, got) + step;
            }

            var moved = b.center - start;
            transform.position += moved;
            float dt = Time.deltaTime;
            velocity = dt > 0 ? moved / dt : Vector3.zero;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }

        // How far box b can go along axis a (up to d) before touching a box it overlaps on the other axes.
        static float Sweep(List<Bounds> solids, Bounds b, int a, float d)
        {
            if (d == 0) return 0;
            const float eps = 1e-4f;
            Vector3 mn = b.min, mx = b.max;
            foreach (var o in solids)
            {
                Vector3 omn = o.min, omx = o.max;
                bool across = true;
                for (int k = 0; k < 3; k++)
                    if (k != a && (omn[k] >= mx[k] - eps || omx[k] <= mn[k] + eps)) across = false;
                if (!across) continue;
                if (d > 0 && omn[a] >= mx[a] - eps) d = Mathf.Min(d, Mathf.Max(0, omn[a] - mx[a]));
                else if (d < 0 && omx[a] <= mn[a] + eps) d = Mathf.Max(d, Mathf.Min(0, omx[a] - mn[a]));
            }
            return d;
        }
    }

    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private bool m_IsKinematic;
        public float mass { get => m_Mass; set => m_Mass = value; }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public Vector3 velocity { get; set; }

        // Changes the velocity at once; Force and Acceleration act over one fixed step.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic) return;
            float dt = Time.fixedDeltaTime;
            // Unity applies added forces during the next simulation step, so there the velocity
            // read right after AddForce is still the old one.
            velocity += mode == ForceMode.Force ? force * (dt / m_Mass)
                : mode == ForceMode.Acceleration ? force * dt
                : mode == ForceMode.Impulse ? force / m_Mass
                : force;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, direction, 0, out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(ray.origin, ray.direction, 0, out hitInfo, maxDistance, layerMask);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, direction, radius, out hitInfo, maxDistance, layerMask);

        // Nearest enabled solid collider of an active object on a layer in the mask; a collider the
        // ray starts in is not hit.
        static bool Cast(Vector3 o, Vector3 d, float r, out RaycastHit hit, float max, int mask)
        {
            hit = default;
            d = d.normalized;
            if (d.sqrMagnitude == 0) return false;
            bool found = false;
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                // Triggers are always skipped here, whereas Unity's queries hit triggers by
                // default through Physics.queriesHitTriggers.
                if (!c.enabled || c.isTrigger || (mask & (1 << c.gameObject.layer)) == 0) continue;
                if (!c.RayTest(o, d, r, out float t, out Vector3 n) || t > max) continue;
                max = t;
                found = true;
                hit = new RaycastHit { point = o + d * t - n * r, normal = n, distance = t, collider = c };
            }
            return found;
        }

        // One fixed step: non-kinematic rigidbodies move by their velocity, then triggers whose box
        // starts or stops overlapping another collider's box send OnTriggerEnter/Exit to both objects.
        public static void Simulate(float step)
        {
            // Bodies here move only by their velocity, with no gravity or collision response, both
            // of which a default Unity Rigidbody has.
            foreach (var rb in Object.FindObjectsOfType<Rigidbody>())
                if (!rb.isKinematic) rb.transform.position += rb.velocity * step;

            var all = new List<Collider>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c.enabled) all.Add(c);
            var now = new HashSet<(Collider, Collider)>();
            var boxes = all.Exists(c => c.isTrigger) ? all.ConvertAll(c => c.bounds) : null;
            for (int i = 0; i < all.Count; i++)
            {
                // Unity sends trigger messages only when one of the pair has a Rigidbody or
                // CharacterController, tests the real shapes, and also sends OnTriggerStay every
                // step. Here any enabled pair with a trigger whose bounding boxes overlap is
                // enough, and no Stay is sent.
                if (!all[i].isTrigger) continue;
                for (int j = 0; j < all.Count; j++)
                {
                    var other = all[j];
                    if (j == i || (other.isTrigger && j < i) || other.gameObject == all[i].gameObject || !Overlap(boxes[i], boxes[j])) continue;
                    var key = touching.Contains((other, all[i])) ? (other, all[i]) : (all[i], other);
                    now.Add(key);
                    if (!touching.Contains(key)) Send(key, "OnTriggerEnter");
                }
            }
            var old = touching;
            touching = now;
            foreach (var key in old)
                if (!now.Contains(key) && Live(key.Item1) && Live(key.Item2)) Send(key, "OnTriggerExit");
        }

        static bool Live(Collider c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        static void Send((Collider, Collider) pair, string message)
        {
            if (Live(pair.Item1)) pair.Item1.gameObject.SendMessage(message, pair.Item2, SendMessageOptions.DontRequireReceiver);
            if (Live(pair.Item2)) pair.Item2.gameObject.SendMessage(message, pair.Item1, SendMessageOptions.DontRequireReceiver);
        }

        internal static bool Overlap(Bounds a, Bounds b)
        {
            Vector3 amn = a.min, amx = a.max, bmn = b.min, bmx = b.max;
            return amn.x < bmx.x && bmn.x < amx.x && amn.y < bmx.y && bmn.y < amx.y && amn.z < bmx.z && bmn.z < amx.z;
        }

        internal static bool Within(Transform t, Transform root)
        {
            for (; t != null; t = t.parent)
                if (t == root) return true;
            return false;
        }

        // Slab test; the normal is that of the face entered. A start inside counts only if allowInside.
        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, bool allowInside, out float t, out Vector3 n)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity, sign = 0;
            int axis = -1;
            t = 0; n = default;
            for (int a = 0; a < 3; a++)
            {
                if (System.Math.Abs(d[a]) < 1e-12f)
                {
                    if (o[a] < min[a] || o[a] > max[a]) return false;
                    continue;
                }
                float t1 = (min[a] - o[a]) / d[a], t2 = (max[a] - o[a]) / d[a], s = -1;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1; }
                if (t1 > tmin) { tmin = t1; axis = a; sign = s; }
                if (t2 < tmax) tmax = t2;
            }
            if (tmin > tmax || tmax < 0 || (tmin < 0 && !allowInside) || axis < 0) return false;
            t = tmin;
            n = Axis(axis, sign);
            return true;
        }

        internal static Vector3 Axis(int a, float v) { var r = Vector3.zero; r[a] = v; return r; }
        internal static Vector3 Abs(Vector3 v) => new Vector3(System.Math.Abs(v.x), System.Math.Abs(v.y), System.Math.Abs(v.z));
        internal static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(a.x / b.x, a.y / b.y, a.z / b.z);
    }
}
