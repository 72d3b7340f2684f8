// Stand-in for UnityEngine.Physics, RaycastHit, LayerMask and Rigidbody (Unity engine): ray and sphere casts, trigger messages, body motion.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    [Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126 }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int triangleIndex { get; internal set; }
        public Collider collider => m_Collider;
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
    }

    public struct LayerMask
    {
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask m) => m.m_Mask;
        public static implicit operator LayerMask(int v) => new LayerMask { m_Mask = v };
        static string[] names;
        static string[] Names
        {
            get
            {
                if (names != null) return names;
                var n = new string[32];
                string file = Host.HostSettings.ContentPath == null ? null : Path.Combine(Host.HostSettings.ContentPath, "Layers.txt");
                // Layer names come from Layers.txt under the host's content path, or from this
                // fixed list when that file is absent, unlike Unity, which takes them from the
                // project's tag and layer settings.
                string[] lines = file != null && File.Exists(file) ? File.ReadAllLines(file)
                    : new[] { "0 Default", "1 TransparentFX", "2 Ignore Raycast", "4 Water", "5 UI", "8 Ball", "9 Collisionmesh", "10 CourseMesh", "11 Coursemesh", "12 Green", "13 Grid", "14 Hole", "15 OBmesh", "16 Onemesh", "17 Terrain", "18 Ignore Onemesh" };
                foreach (var l in lines)
                {
                    int sp = l.IndexOf(' ');
                    if (sp > 0 && int.TryParse(l.Substring(0, sp), out int i) && i >= 0 && i < 32) n[i] = l.Substring(sp + 1).Trim();
                }
                return names = n;
            }
        }
        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var s in layerNames) { int i = NameToLayer(s); if (i >= 0) m |= 1 << i; }
            return m;
        }
    }

    public class Rigidbody : Component
    {
        Vector3 v, acc, dv;
        public Vector3 velocity { get => v; set { v = value; sleeping = false; } }
        public Vector3 angularVelocity { get; set; }
        public float drag { get; set; }
        public float mass { get; set; } = 1f;
        public float maxAngularVelocity { get; set; } = 7f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        bool sleeping;
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (mode == ForceMode.Force) acc += force / mass; else if (mode == ForceMode.Acceleration) acc += force;
            else dv += mode == ForceMode.Impulse ? force / mass : force;
            sleeping = false;
        }
        /// <summary>
        /// An empty body: torque is ignored and angularVelocity is never changed here, unlike
        /// Unity, which spins the body.
        /// </summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { }
        public void Sleep() { sleeping = true; v = Vector3.zero; angularVelocity = Vector3.zero; }

        // One physics step (semi-implicit Euler): forces and gravity change the velocity, drag damps it, frozen axes stay,
        // and the body moves by it; its own sphere collider stops at other solid colliders and slides along them.
        internal void Step(float dt)
        {
            if (!isKinematic && !sleeping)
            {
                v += dv + (acc + (useGravity ? Physics.gravity : Vector3.zero)) * dt;
                v *= Mathf.Clamp01(1 - drag * dt);
                var c = constraints;
                v = new Vector3((c & RigidbodyConstraints.FreezePositionX) != 0 ? 0 : v.x, (c & RigidbodyConstraints.FreezePositionY) != 0 ? 0 : v.y, (c & RigidbodyConstraints.FreezePositionZ) != 0 ? 0 : v.z);
                var sc = GetComponent<SphereCollider>();
                // Only a SphereCollider on the body's own GameObject collides, and angularVelocity
                // never turns the body, unlike Unity, which uses all of the body's colliders and
                // integrates rotation; with no enabled solid sphere the body passes through
                // everything.
                if (sc == null || !sc.enabled || sc.isTrigger) position += v * dt; else Physics.Slide(this, sc, v * dt, ref v);
            }
            acc = dv = Vector3.zero;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static bool queriesHitTriggers = true;
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        static List<Collider> Candidates(int mask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            var list = new List<Collider>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c != null && c.enabled && c.gameObject.activeInHierarchy && (mask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger))
                    list.Add(c);
            return list;
        }

        static bool Cast(Vector3 origin, float radius, Vector3 dir, out RaycastHit hit, float maxDistance, int mask, QueryTriggerInteraction q)
        {
            hit = default;
            float len = dir.magnitude;
            if (len < 1e-12f) return false;
            dir = dir / len;
            bool found = false;
            foreach (var c in Candidates(mask, q))
                if (c.Cast(origin, dir, radius, out var h) && h.distance <= maxDistance && (!found || h.distance < hit.distance)) { hit = h; found = true; }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, 0f, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, 0f, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(ray.origin, 0f, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(ray.origin, 0f, ray.direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, radius, direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var res = new List<RaycastHit>();
            var dir = ray.direction.normalized;
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
                if (c.Cast(ray.origin, dir, 0f, out var h) && h.distance <= maxDistance) res.Add(h);
            return res.ToArray();
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);

        // Moves a body's sphere by d: at a solid collider of a layer it collides with it stops on the surface, loses the velocity into it and slides on.
        internal static void Slide(Rigidbody rb, SphereCollider sc, Vector3 d, ref Vector3 v)
        {
            var off = rb.position - sc.WorldCenter; var p = sc.WorldCenter; float r = sc.WorldRadius;
            for (int i = 0; i < 3; i++)
            {
                float len = d.magnitude;
                if (len < 1e-7f) break;
                var dir = d / len; RaycastHit hit = default; bool found = false;
                foreach (var c in Candidates(~Ignored(sc.gameObject.layer), QueryTriggerInteraction.Ignore))
                    if (c.attachedRigidbody != rb && c.Cast(p, dir, r * 0.9f, out var h) && h.distance <= len && (!found || h.distance < hit.distance)) { hit = h; found = true; }
                if (!found) { p += d; break; }
                var n = hit.normal;
                p = hit.point + n * r;
                // Only the velocity into the surface is removed, so there is no bounce and no
                // friction along the surface, where Unity's default physics material slows a
                // sliding body.
                v -= n * Mathf.Min(0, Vector3.Dot(v, n));
                d = dir * (len - hit.distance);
                d -= n * Vector3.Dot(d, n);
            }
            rb.position = p + off;
        }

        // The layer collision matrix: per layer, the layers it does not collide with (IgnoreLayerCollisions.txt beside Layers.txt, lines "A: B, C").
        static int[] ignored;
        static int Ignored(int layer)
        {
            if (ignored == null)
            {
                var m = new int[32];
                string file = Host.HostSettings.ContentPath == null ? null : Path.Combine(Host.HostSettings.ContentPath, "IgnoreLayerCollisions.txt");
                foreach (var l in file != null && File.Exists(file) ? File.ReadAllLines(file) : new string[0])
                {
                    var p = l.Split(':'); int a = LayerMask.NameToLayer(p[0].Trim());
                    if (p.Length == 2 && a >= 0)
                        foreach (var n in p[1].Split(',')) { int b = LayerMask.NameToLayer(n.Trim()); if (b >= 0) { m[a] |= 1 << b; m[b] |= 1 << a; } }
                }
                ignored = m;
            }
            return layer >= 0 && layer < 32 ? ignored[layer] : 0;
        }

        /// <summary>Host hook, once per fixed step after the scripts' FixedUpdate: moves every awake Rigidbody.</summary>
        public static void HostFixedStep()
        {
            foreach (var rb in Object.FindObjectsOfType<Rigidbody>()) if (rb != null && rb.gameObject.activeInHierarchy) rb.Step(Time.fixedDeltaTime);
        }

        // Trigger pairs (trigger, other) that overlapped at the last HostSimulate.
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static bool Live(Collider c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        /// <summary>Host hook, once per frame: sends OnTriggerEnter/OnTriggerExit for trigger colliders that a Rigidbody's collider entered or left.</summary>
        public static void HostSimulate()
        {
            var all = new List<Collider>();
            foreach (var c in Object.FindObjectsOfType<Collider>()) if (Live(c)) all.Add(c);
            var now = new HashSet<(Collider, Collider)>();
            foreach (var t in all)
            {
                if (!t.isTrigger) continue;
                foreach (var o in all)
                {
                    if (o == t || (t.attachedRigidbody == null && o.attachedRigidbody == null) || (o.attachedRigidbody != null && o.attachedRigidbody == t.attachedRigidbody)) continue;
                    if (o.isTrigger && now.Contains((o, t))) continue;
                    if (Collider.Overlap(t, o)) now.Add(o.isTrigger && touching.Contains((o, t)) ? (o, t) : (t, o));
                }
            }
            // Unity sends trigger messages from the physics step and also sends OnTriggerStay
            // while a pair stays overlapped; OnTriggerStay is never sent here.
            foreach (var p in now) if (!touching.Contains(p)) Send(p, "OnTriggerEnter");
            foreach (var p in touching) if (!now.Contains(p) && Live(p.Item1) && Live(p.Item2)) Send(p, "OnTriggerExit");
            touching = now;
        }

        static void Send((Collider, Collider) p, string msg)
        {
            SendTo(p.Item1.gameObject, msg, p.Item2);
            var rb = p.Item2.attachedRigidbody;
            SendTo(p.Item2.gameObject, msg, p.Item1);
            if (rb != null && rb.gameObject != p.Item2.gameObject) SendTo(rb.gameObject, msg, p.Item1);
        }

        static void SendTo(GameObject go, string msg, Collider arg)
        {
            if (go == null) return;
            foreach (var mb in go.GetComponents<MonoBehaviour>())
            {
                if (mb == null) continue;
                MethodInfo m = null;
                for (var ty = mb.GetType(); m == null && ty != null; ty = ty.BaseType)
                    m = ty.GetMethod(msg, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { typeof(Collider) }, null);
                if (m == null) continue;
                try { m.Invoke(mb, new object[] { arg }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            }
        }
    }
}
