// Stand-in for UnityEngine.Object (Unity engine): identity, "destroyed equals null", Instantiate, Destroy, Find*.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine.Events;
using UnityEngine.Host;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsInactive { Exclude, Include }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum Space { World, Self }

    public class Object
    {
        static int ids;
        internal int _id = System.Threading.Interlocked.Increment(ref ids);
        internal bool _destroyed;
        string _name = "";

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => _name;
        internal virtual void SetName(string v) => _name = v;
        public HideFlags hideFlags { get; set; }
        public override string ToString() => $"{name} ({GetType().FullName})";

        static bool Dead(Object o) => o is null || o._destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) && Dead(b) || (object)a == b && !Dead(a);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => o is Object x ? this == x : o == null && Dead(this);
        public override int GetHashCode() => _id;

        // Instantiate
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, default);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, false, position, rotation);
        public static Object Instantiate(Object original) => Clone(original, null, false, null, default);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, default);

        public static void Destroy(Object obj) { if (!Dead(obj)) Runtime.QueueDestroy(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go._tr.parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            go._scene = SceneManagement.SceneManager.ddol;
        }

        // Find
        internal static IEnumerable<Object> Live(Type t, bool inactive)
        {
            foreach (var g in Runtime.objects.ToArray())
            {
                if (g._destroyed || !inactive && !g.activeInHierarchy) continue;
                if (t.IsInstanceOfType(g)) yield return g;
                else foreach (var c in g._comps) if (!c._destroyed && t.IsInstanceOfType(c)) yield return c;
            }
        }
        public static Object FindObjectOfType(Type type) => Live(type, false).FirstOrDefault();
        public static Object FindObjectOfType(Type type, bool includeInactive) => Live(type, includeInactive).FirstOrDefault();
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindObjectOfType(typeof(T), includeInactive);
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindObjectOfType<T>(inactive == FindObjectsInactive.Include);
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindObjectOfType<T>(inactive == FindObjectsInactive.Include);
        public static Object FindFirstObjectByType(Type type) => FindObjectOfType(type);
        public static T[] FindObjectsOfType<T>() where T : Object => Live(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Live(typeof(T), includeInactive).Cast<T>().ToArray();

        // Cloning: a GameObject hierarchy with its components; references inside it point at the clones.
        static Object Clone(Object original, Transform parent, bool stays, Vector3? pos, Quaternion rot)
        {
            if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<Object, Object>();
            if (src == null)
            {
                var n = (Object)Create(original.GetType());
                map[original] = n;
                CopyFields(original, n, map);
                n.name = original.name + "(Clone)"; n.hideFlags = original.hideFlags;
                if (n is ScriptableObject) { Runtime.Call(n, "Awake"); Runtime.Call(n, "OnEnable"); }
                return n;
            }
            var root = CloneTree(src, map);
            foreach (var kv in map.ToArray()) if (kv.Key is Component c && !(c is Transform)) CopyFields(c, kv.Value, map);
            root.name = src.name + "(Clone)";
            var t = root._tr; var st = src._tr;
            if (parent != null)
            {
                t.Attach(parent);
                if (stays) { t.position = st.position; t.rotation = st.rotation; }
            }
            else { t.localPosition = st.position; t.localRotation = st.rotation; }
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot; }
            if (parent == null || !parent.gameObject._asset) Runtime.Place(root, parent == null ? SceneManagement.SceneManager.active : null);
            return original is GameObject ? root : map[original];
        }

        static GameObject CloneTree(GameObject g, Dictionary<Object, Object> map)
        {
            var c = new GameObject(g.name, true, g._tr is RectTransform) { layer = g.layer, tag = g.tag };
            c._active = g._active;
            map[g] = c; map[g._tr] = c._tr;
            c._tr.CopyFrom(g._tr);
            foreach (var comp in g._comps) if (!(comp is Transform)) map[comp] = c.Attach(comp.GetType());
            foreach (var ch in g._tr._children) CloneTree(ch.gameObject, map)._tr.Attach(c._tr);
            return c;
        }

        internal static bool Engine(Type t) => t.Assembly == typeof(Object).Assembly;
        static bool Stop(Type t) => t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);
        internal static bool Serialized(FieldInfo f) => !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && (f.IsPublic && !f.IsNotSerialized || f.IsDefined(typeof(SerializeField), true));
        internal static bool UserSerializable(Type t)
        {
            if (!t.IsClass || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || !t.IsDefined(typeof(SerializableAttribute), false)) return false;
            var a = t.Assembly.GetName().Name;
            return t.Assembly != typeof(object).Assembly && !a.StartsWith("System") && !a.StartsWith("Newtonsoft") && a != "netstandard";
        }
        internal static object Create(Type t)
        {
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) return Activator.CreateInstance(t, true);
            var o = FormatterServices.GetUninitializedObject(t);
            if (o is Object u) u._id = System.Threading.Interlocked.Increment(ref ids);
            return o;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            for (var t = from.GetType(); !Stop(t); t = t.BaseType)
            {
                bool eng = Engine(t);
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!eng && !Serialized(f)) continue;
                    var v = Copy(f.GetValue(from), map, eng, depth, out bool ok);
                    if (ok) f.SetValue(to, v);
                }
            }
            if (from is Behaviour b) ((Behaviour)to)._enabled = b._enabled;
        }

        static object Copy(object v, Dictionary<Object, Object> map, bool eng, int depth, out bool ok)
        {
            ok = true;
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            // A serializable struct of the game's is a fresh box: its references are remapped in place.
            if (t.IsValueType) { if (t.IsDefined(typeof(SerializableAttribute), false) && !Engine(t) && depth < 8) CopyFields(v, v, map, depth + 1); return v; }
            // A UnityEvent field becomes a new, empty event, so the clone keeps none of the
            // listeners, where Unity's Instantiate keeps the persistent ones.
            if (v is UnityEventBase) return Activator.CreateInstance(t);
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var e = Copy(a.GetValue(i), map, eng, depth, out bool k); r.SetValue(k ? e : a.GetValue(i), i); }
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) { var c = Copy(e, map, eng, depth, out bool k); l.Add(k ? c : e); }
                return l;
            }
            if (UserSerializable(t) && depth < 8) { var n = Create(t); CopyFields(v, n, map, depth + 1); return n; }
            if (eng) return v;
            ok = false; return null;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = Make(type);
            Runtime.Call(so, "Awake"); Runtime.Call(so, "OnEnable");
            return so;
        }
        internal static ScriptableObject Make(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }
}
