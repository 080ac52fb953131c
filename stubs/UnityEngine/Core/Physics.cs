// Stand-in for UnityEngine physics queries and Camera: Collider/BoxCollider, Rigidbody, Physics ray/sphere casts against oriented boxes, trigger messages, LayerMask, Camera projection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    [Serializable]
    public struct LayerMask
    {
        [SerializeField] int m_Mask;
        static readonly string[] s_Names = BuildNames();
        static string[] BuildNames() { var n = new string[32]; n[0] = "Default"; n[1] = "TransparentFX"; n[2] = "Ignore Raycast"; n[4] = "Water"; n[5] = "UI"; return n; }
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_Names[layer] ?? "" : "";
        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName);
        public static int GetMask(params string[] layerNames) { int m = 0; foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
        public override string ToString() => m_Mask.ToString();
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
    }

    public class Collider : Component
    {
        internal bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => m_GameObject.GetComponentInParent<Rigidbody>(true);
        internal override bool IsEnabledForMessages => m_Enabled;
        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalExtents => Vector3.zero;
        internal bool Active => m_Enabled && !m_Destroyed && m_GameObject != null && !m_GameObject.m_IsAsset && m_GameObject.activeInHierarchy;
        public Bounds bounds
        {
            get
            {
                var t = transform; var c = LocalCenter; var e = LocalExtents; var b = new Bounds(t.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++) b.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalExtents => new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)) * 0.5f;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        /// <summary>
        /// Only gravity and the two drag terms move the body here, and this step never reads mass.
        /// Nothing stops the body at other colliders, whereas Unity's physics resolves contacts so
        /// bodies collide and come to rest on each other.
        /// </summary>
        internal void Integrate(float dt)
        {
            if (isKinematic) return;
            if (useGravity) velocity += Physics.gravity * dt;
            velocity *= 1f / (1f + drag * dt);
            angularVelocity *= 1f / (1f + angularDrag * dt);
            if (velocity != Vector3.zero) transform.position += velocity * dt;
            if (angularVelocity.sqrMagnitude > 1E-12f) transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity) * transform.rotation;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        static readonly HashSet<(Collider, Collider)> s_Pairs = new HashSet<(Collider, Collider)>();

        internal static void ResetInternal() { s_Pairs.Clear(); gravity = new Vector3(0f, -9.81f, 0f); queriesHitTriggers = true; }

        // Ray (or swept sphere, as a ray against the box grown by radius) against one oriented box.
        static bool CastOne(Collider col, Ray ray, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var t = col.transform;
            var m = t.worldToLocalMatrix;
            var lo = m.MultiplyPoint3x4(ray.origin); var ld = m.MultiplyVector(ray.direction);
            var c = col.LocalCenter; var e = col.LocalExtents;
            if (radius > 0f) { var s = t.lossyScale; e += new Vector3(radius / Math.Max(Math.Abs(s.x), 1E-6f), radius / Math.Max(Math.Abs(s.y), 1E-6f), radius / Math.Max(Math.Abs(s.z), 1E-6f)); }
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity; int axis = -1; float sign = 0f;
            for (int i = 0; i < 3; i++)
            {
                float o = lo[i], d = ld[i], mn = c[i] - e[i], mx = c[i] + e[i];
                if (Math.Abs(d) < 1E-12f) { if (o < mn || o > mx) return false; continue; }
                float t1 = (mn - o) / d, t2 = (mx - o) / d, s1 = -1f;
                if (t1 > t2) { var x = t1; t1 = t2; t2 = x; s1 = 1f; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s1; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (tmax < 0f || tmin > maxDistance) return false;
            if (axis < 0 || tmin < 0f)
            {
                // Ray casts ignore a collider around the origin; sphere casts report it at distance 0 (as the engine's *CastAll/NonAlloc do).
                if (radius <= 0f) return false;
                hit.m_Collider = col; hit.normal = -ray.direction;
                return true;
            }
            var n = Vector3.zero; n[axis] = sign;
            hit.m_Collider = col; hit.distance = tmin; hit.point = ray.origin + ray.direction * tmin; hit.normal = (t.rotation * n).normalized;
            return true;
        }

        /// <summary>
        /// Every live collider is tested and the hits are sorted nearest first. Unity's NonAlloc
        /// queries promise no order, so code that relies on this ordering gets it only in this
        /// stub.
        /// </summary>
        static int Cast(Ray ray, float radius, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            var list = new List<RaycastHit>();
            foreach (var c in EngineLoop.LiveComponents())
            {
                if (!(c is Collider col) || !col.Active || (col.isTrigger && !triggers) || (layerMask & (1 << col.m_GameObject.m_Layer)) == 0) continue;
                if (CastOne(col, ray, radius, maxDistance, out var h)) list.Add(h);
            }
            list.Sort((a, b) => a.distance.CompareTo(b.distance));
            int n = Math.Min(list.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = list[i];
            return n;
        }
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(ray, 0f, results, maxDistance, layerMask, queryTriggerInteraction);
        public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(ray, radius, results, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var one = new RaycastHit[1];
            bool hit = Cast(ray, 0f, one, maxDistance, layerMask, queryTriggerInteraction) > 0;
            hitInfo = one[0];
            return hit;
        }

        // Once per FixedUpdate: move free rigidbodies, then OnTriggerEnter/Exit for trigger pairs where one side has a Rigidbody (bounds overlap).
        internal static void SimulateTriggers()
        {
            var comps = EngineLoop.LiveComponents().ToList();
            foreach (var c in comps) if (c is Rigidbody rb && rb.m_GameObject.activeInHierarchy && !rb.m_GameObject.m_IsAsset) rb.Integrate(Time.fixedDeltaTime);
            if (s_Pairs.Count == 0 && !comps.Any(c => c is Rigidbody)) return;
            // Overlap is judged on each collider's world-axis bounds, not the oriented box, so a
            // rotated trigger fires early. Only Enter and Exit are sent. Unlike Unity, there is no
            // OnTriggerStay each step and there are no OnCollision messages.
            var cols = comps.OfType<Collider>().Where(c => c.Active).ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var a in cols.Where(c => c.attachedRigidbody != null).ToList())
            {
                var ba = a.bounds;
                foreach (var b in cols)
                {
                    if (a == b || !(a.isTrigger || b.isTrigger) || (b.attachedRigidbody != null && b.attachedRigidbody == a.attachedRigidbody)) continue;
                    var key = a.m_InstanceID < b.m_InstanceID ? (a, b) : (b, a);
                    if (!now.Contains(key) && ba.Intersects(b.bounds)) now.Add(key);
                }
            }
            foreach (var p in now) if (s_Pairs.Add(p)) Notify(p.Item1, p.Item2, "OnTriggerEnter");
            foreach (var p in s_Pairs.ToList())
            {
                if (now.Contains(p)) continue;
                s_Pairs.Remove(p);
                if (p.Item1.Active && p.Item2.Active) Notify(p.Item1, p.Item2, "OnTriggerExit");
            }
        }
        static void Notify(Collider a, Collider b, string msg) { Send(a, b, msg); Send(b, a, msg); }
        static void Send(Collider self, Collider other, string msg)
        {
            EngineLoop.SendToGameObject(self.m_GameObject, msg, other);
            var rb = self.attachedRigidbody;
            if (rb != null && rb.m_GameObject != self.m_GameObject) EngineLoop.SendToGameObject(rb.m_GameObject, msg, other);
        }
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum StereoTargetEyeMask { None = 0, Left = 1, Right = 2, Both = 3 }

    public class Camera : Behaviour
    {
        float m_Aspect = -1f;
        Matrix4x4? m_Projection;

        /// <summary>
        /// When no camera is tagged MainCamera, this falls back to the first active, enabled camera
        /// it finds. Unity returns null in that case.
        /// </summary>
        public static Camera main
        {
            get
            {
                Camera any = null;
                foreach (var c in EngineLoop.LiveComponents())
                    if (c is Camera cam && cam.m_Enabled && cam.m_GameObject.activeInHierarchy && !cam.m_GameObject.m_IsAsset)
                    {
                        if (cam.m_GameObject.CompareTag("MainCamera")) return cam;
                        if (any == null) any = cam;
                    }
                return any;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public StereoTargetEyeMask stereoTargetEye { get; set; } = StereoTargetEyeMask.Both;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
        public float aspect { get => m_Aspect > 0f ? m_Aspect : pixelRect.height > 0 ? pixelRect.width / pixelRect.height : 1f; set => m_Aspect = value; }
        public void ResetAspect() => m_Aspect = -1f;
        public Matrix4x4 projectionMatrix { get => m_Projection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); set => m_Projection = value; }
        public void ResetProjectionMatrix() => m_Projection = null;

        Vector3 CamDir(Vector2 viewport, float z)
        {
            float nx = viewport.x * 2f - 1f, ny = viewport.y * 2f - 1f, ty = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(nx * ty * aspect * z, ny * ty * z, z);
        }
        public Vector3 ScreenToViewportPoint(Vector3 p) { var r = pixelRect; return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z); }
        /// <summary>
        /// The ray is built from fieldOfView and aspect, so a matrix set through projectionMatrix
        /// does not change it. Unity builds the ray from the camera's projection.
        /// </summary>
        public Ray ViewportPointToRay(Vector3 pos) { var t = transform; var q = t.rotation; return new Ray(t.position + q * CamDir(pos, nearClipPlane), q * CamDir(pos, 1f)); }
        public Ray ScreenPointToRay(Vector3 pos) => ViewportPointToRay(ScreenToViewportPoint(pos));

        // The engine's XR camera: once a headset pose is supplied (InputTracking.SetLocalPose of the head), a camera rendering to the eyes takes the tracked head pose.
        void Update()
        {
            if (stereoTargetEye == StereoTargetEyeMask.None || !XR.InputTracking.HasPose(XR.XRNode.Head)) return;
            transform.localPosition = XR.InputTracking.GetLocalPosition(XR.XRNode.Head);
            transform.localRotation = XR.InputTracking.GetLocalRotation(XR.XRNode.Head);
        }
    }
}
