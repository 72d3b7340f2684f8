// Stand-in for the Unity player's frame loop and scene/prefab loading (Unity engine), plus the host API the Player calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine.Host
{
    public static class HostLoop
    {
        static readonly List<Action> posted = new List<Action>();

        // Unity's player quits (OnApplicationQuit, every OnDestroy) before its runtime ends, so the plugins closed there call no more
        // into it; a process or test domain that ends without Quit quits at its end (the sensor plugin's thread hung or crashed Mono's exit).
        static HostLoop() { AppDomain.CurrentDomain.ProcessExit += (s, e) => Quit(); AppDomain.CurrentDomain.DomainUnload += (s, e) => Quit(); }

        // Queues an action for the main thread; it runs at the start of the next Step. Thread-safe.
        public static void Post(Action a) { lock (posted) posted.Add(a); }

        // Runs one frame.
        public static void Step(float deltaTime)
        {
            Action[] todo;
            lock (posted) { todo = posted.ToArray(); posted.Clear(); }
            foreach (var a in todo) { try { a(); } catch (Exception e) { Debug.LogException(e); } }
            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime; Time.unscaledTime += deltaTime;
            Time.dt = deltaTime * Time.timeScale; Time.time += Time.dt;
            Runtime.RunStarts();
            Runtime.fixedAcc += Time.dt;
            for (int n = 0; Runtime.fixedAcc >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0; n++)
            {
                // After ten fixed steps in one frame, the rest of the accumulated time is dropped;
                // Unity instead limits the time fed to fixed steps by Time.maximumDeltaTime.
                if (n == 10) { Runtime.fixedAcc = 0; break; }
                Runtime.fixedAcc -= Time.fixedDeltaTime; Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixed = true;
                try { Runtime.Broadcast("FixedUpdate", true); } finally { Time.inFixed = false; }
                Physics.HostFixedStep();
                Runtime.Resume(Coroutine.WaitKind.Fixed);
            }
            Physics.HostSimulate();
            Runtime.Broadcast("Update", true);
            foreach (var i in Runtime.invokes.Where(i => i.at <= Time.time).ToArray())
            {
                Runtime.invokes.Remove(i);
                if (i.mb) Runtime.Call(i.mb, i.name);
            }
            Runtime.Resume(Coroutine.WaitKind.Frame);
            Runtime.Broadcast("LateUpdate", true);
            Runtime.Resume(Coroutine.WaitKind.EndOfFrame);
            HostInput.EndFrame();
            Runtime.FlushDestroy();
            SceneManager.Process();
            Runtime.FlushDestroy();
        }

        // Sends OnApplicationQuit, then destroys every object, as the player does on exit.
        public static void Quit()
        {
            Runtime.Broadcast("OnApplicationQuit", false);
            foreach (var g in Runtime.objects.Where(g => g._tr.parent == null).ToArray()) Runtime.DestroyNow(g);
            Runtime.objects.Clear();
        }

        public static void Pause(bool paused) => Runtime.Broadcast("OnApplicationPause", false, paused);

        // Sends a message (e.g. OnTriggerEnter with the other Collider) to every MonoBehaviour on the object.
        public static void Message(GameObject go, string method, object arg = null)
        {
            foreach (var c in go._comps.ToArray()) if (c is MonoBehaviour mb && mb._awoken && !mb._destroyed) Runtime.Call(mb, method, arg);
        }
    }

    public static class HostMeshes
    {
        // A flat rectangle at height y over x0..x1, z0..z1, its vertices added to v: a grid of cells about step wide (0: one cell),
        // as a modelled green has; returns its triangles.
        public static int[] Grid(List<Vector3> v, float y, float x0, float z0, float x1, float z1, float step)
        {
            int i = v.Count, nx = step > 0 ? Mathf.CeilToInt((x1 - x0) / step) : 1, nz = step > 0 ? Mathf.CeilToInt((z1 - z0) / step) : 1;
            for (int a = 0; a <= nx; a++) for (int b = 0; b <= nz; b++) v.Add(new Vector3(Mathf.Lerp(x0, x1, (float)a / nx), y, Mathf.Lerp(z0, z1, (float)b / nz)));
            return Enumerable.Range(0, nx * nz).Select(k => i + k / nz * (nz + 1) + k % nz).SelectMany(c => new[] { c, c + 1, c + nz + 2, c, c + nz + 2, c + nz + 1 }).ToArray();
        }
    }

    public static class HostScenes
    {
        // Scene name -> root MonoBehaviour types; SceneManager.LoadScene(Async) asks it.
        public static Func<string, Type[]> Table;
    }

    public static class HostObjects
    {
        const int MaxDepth = 3;

        // Set by the Player: the prefab and scene data that filling cannot infer; runs on a prefab or a scene's roots before Awake.
        public static Action<GameObject[]> Setup;

        // A GameObject holding that component with its serialized fields filled. asPrefab: an asset outside the scene.
        public static GameObject Build(Type componentType, string name, bool asPrefab)
        {
            var go = new GameObject(name ?? componentType?.Name ?? "GameObject", true, true);
            if (componentType != null) { var c = go.AddComponent(componentType); if (c != null) Fill(c, go, 0, null); }
            Setup?.Invoke(new[] { go });
            if (!asPrefab) Runtime.Place(go, SceneManager.active);
            return go;
        }

        // A scene's root objects: all created and filled before any Awake.
        internal static void BuildScene(Type[] types, SceneData scene)
        {
            // A non-script component in the list (e.g. a Canvas) joins the root before it.
            var roots = new List<GameObject>(); var main = new List<Component>();
            foreach (var t in types)
                if (roots.Count > 0 && !typeof(MonoBehaviour).IsAssignableFrom(t)) roots[roots.Count - 1].AddComponent(t);
                else { roots.Add(new GameObject(t.Name, true, true)); main.Add(roots[roots.Count - 1].AddComponent(t)); }
            for (int i = 0; i < roots.Count; i++) if (main[i] != null) Fill(main[i], roots[i], 0, roots);
            Setup?.Invoke(roots.ToArray());
            // Setup may place a root under another (a scene's page under its canvas).
            roots.RemoveAll(g => g._tr.parent != null);
            foreach (var g in roots) Runtime.Register(g, scene);
            Runtime.Activate(roots.SelectMany(Runtime.Collect));
        }

        // refs false: only what Unity's serializer gives a component added at run time (no object references).
        internal static void Fill(object target, GameObject owner, int depth, List<GameObject> batch, bool refs = true)
        {
            for (var t = target.GetType(); t != null && t != typeof(object) && !Object.Engine(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!Object.Serialized(f)) continue;
                    var ft = f.FieldType;
                    if (ft.IsValueType && !ft.IsPrimitive && !ft.IsEnum && !Object.Engine(ft) && ft.IsDefined(typeof(SerializableAttribute), false) && depth < 6)
                    { var box = f.GetValue(target); Fill(box, owner, depth + 1, batch, refs); f.SetValue(target, box); continue; }
                    var cur = f.GetValue(target);
                    // A holder that AddComponent already made (no object references) gets the prefab's references.
                    if (refs && cur != null && Object.UserSerializable(ft) && depth < 6) { Fill(cur, owner, depth + 1, batch); continue; }
                    if (ft.IsValueType || cur != null) continue;
                    var v = Make(ft, f.Name, owner, depth, batch, refs);
                    if (v != null) f.SetValue(target, v);
                }
        }

        static object Make(Type ft, string name, GameObject owner, int depth, List<GameObject> batch, bool refs)
        {
            if (!refs && typeof(Object).IsAssignableFrom(ft)) return null;
            if (ft == typeof(string)) return "";
            if (ft == typeof(TextAsset)) return Resources.Load<TextAsset>(name);
            if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (typeof(UnityEventBase).IsAssignableFrom(ft)) return ft.IsAbstract ? null : Activator.CreateInstance(ft, true);
            // An unassigned GameObject field gets a new child object here, up to three levels
            // deep, where Unity leaves an unassigned reference null.
            if (ft == typeof(GameObject)) return depth < MaxDepth ? Child(name, owner) : null;
            if (typeof(Component).IsAssignableFrom(ft))
            {
                // A component field takes the first matching component on a live root object, or
                // else a new child carrying one, where Unity leaves an unassigned reference null.
                if (!Object.Engine(ft))
                    foreach (var g in (batch ?? Enumerable.Empty<GameObject>()).Concat(Runtime.objects))
                        if (!g._destroyed && g._tr.parent == null && g.GetComponent(ft) is Component s) return s;
                if (ft.IsAbstract || depth >= MaxDepth) return null;
                var go = Child(name, owner);
                if (typeof(Transform).IsAssignableFrom(ft)) return go._tr;
                var c = go.AddComponent(ft);
                if (c != null) Fill(c, go, depth + 1, batch);
                return c;
            }
            // A ScriptableObject field gets a fresh instance that has already had Awake and
            // OnEnable, where Unity leaves an unassigned reference null.
            if (typeof(ScriptableObject).IsAssignableFrom(ft))
            {
                if (ft.IsAbstract) return null;
                var so = ScriptableObject.Make(ft);
                so.name = name;
                Fill(so, null, depth + 1, batch);
                Runtime.Call(so, "Awake"); Runtime.Call(so, "OnEnable");
                return so;
            }
            if (typeof(Object).IsAssignableFrom(ft)) return !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(ft) : null;
            if (Object.UserSerializable(ft) && depth < 6 && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                var o = Activator.CreateInstance(ft, true);
                Fill(o, owner, depth + 1, batch, refs);
                return o;
            }
            return null;
        }

        static GameObject Child(string name, GameObject owner)
        {
            var g = new GameObject(name, true, true);
            if (owner != null) g._tr.Attach(owner._tr);
            return g;
        }
    }

    // The engine's object registry, message dispatch and lifecycle.
    internal static class Runtime
    {
        [ThreadStatic] internal static GameObject constructing;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour mb, string name, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        internal static float fixedAcc;

        static MethodInfo Method(Type type, string name)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name), out var m)) return m;
                for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                return methods[(type, name)] = m;
            }
        }
        static int Order(MonoBehaviour mb)
        {
            var t = mb.GetType();
            if (!orders.TryGetValue(t, out var o))
                orders[t] = o = (t.GetCustomAttributes(typeof(DefaultExecutionOrder), true).FirstOrDefault() as DefaultExecutionOrder)?.order ?? 0;
            return o;
        }

        internal static void Call(Object target, string name, object arg = null)
        {
            var m = Method(target.GetType(), name);
            if (m == null) return;
            try
            {
                var r = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
                if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
        }

        internal static void Broadcast(string name, bool started, object arg = null)
        {
            foreach (var mb in behaviours.ToArray())
                if (mb._live && !mb._destroyed && (!started || mb._started)) Call(mb, name, arg);
        }

        internal static void Resume(Coroutine.WaitKind phase)
        {
            foreach (var c in coroutines.ToArray()) if (c.Ready(phase)) c.Advance();
        }

        internal static void RunStarts()
        {
            for (int n = 0; pendingStart.Count > 0 && n < 100; n++)
            {
                var list = pendingStart.OrderBy(Order).ToList();
                pendingStart.Clear();
                foreach (var mb in list)
                {
                    mb._startQueued = false;
                    if (mb._destroyed || mb._started || !mb._live) continue;
                    mb._started = true;
                    Call(mb, "Start");
                }
            }
        }

        internal static IEnumerable<MonoBehaviour> Collect(GameObject g) => g.Tree(false).SelectMany(x => x._comps.OfType<MonoBehaviour>()).ToList();

        internal static void Register(GameObject root, SceneData scene)
        {
            if (scene != null) root._scene = scene;
            foreach (var g in root.Tree(true)) { g._asset = false; objects.Add(g); }
        }
        internal static void Place(GameObject root, SceneData scene)
        {
            Register(root, scene);
            if (root.activeInHierarchy) Activate(Collect(root));
        }

        internal static void Activate(IEnumerable<MonoBehaviour> list)
        {
            foreach (var mb in list.OrderBy(Order).ToList())
            {
                if (mb._destroyed || mb._go._asset || !mb._go.activeInHierarchy) continue;
                if (!mb._awoken)
                {
                    mb._awoken = true;
                    int o = Order(mb), i = behaviours.FindIndex(x => Order(x) > o);
                    behaviours.Insert(i < 0 ? behaviours.Count : i, mb);
                    Call(mb, "Awake");
                }
                if (mb._enabled && !mb._live && !mb._destroyed && mb._go.activeInHierarchy) Enable(mb);
            }
        }
        static void Enable(MonoBehaviour mb)
        {
            mb._live = true;
            Call(mb, "OnEnable");
            if (!mb._started && !mb._startQueued) { mb._startQueued = true; pendingStart.Add(mb); }
        }
        static void Disable(MonoBehaviour mb) { mb._live = false; Call(mb, "OnDisable"); }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb._awoken || mb._destroyed || mb._go._asset || !mb._go.activeInHierarchy) return;
            if (mb._enabled && !mb._live) Enable(mb);
            else if (!mb._enabled && mb._live) Disable(mb);
        }

        internal static void ActiveChanged(GameObject g, bool was)
        {
            if (g._asset || g._destroyed) return;
            bool now = g.activeInHierarchy;
            if (now && !was) Activate(Collect(g));
            else if (!now && was) Deactivate(g);
        }
        static void Deactivate(GameObject g)
        {
            var mbs = new HashSet<MonoBehaviour>(g.Tree(true).SelectMany(x => x._comps.OfType<MonoBehaviour>()));
            foreach (var c in coroutines.Where(c => mbs.Contains(c.owner)).ToArray()) c.Stop();
            foreach (var mb in mbs) if (mb._live) Disable(mb);
        }

        internal static void QueueDestroy(Object o) { if (!toDestroy.Contains(o)) toDestroy.Add(o); }
        internal static void FlushDestroy()
        {
            for (int n = 0; toDestroy.Count > 0 && n < 100; n++)
            {
                var list = toDestroy.ToArray();
                toDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            objects.RemoveAll(g => g._destroyed);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o._destroyed) return;
            switch (o)
            {
                case GameObject g:
                    if (!g._asset && g.activeInHierarchy) Deactivate(g);
                    var all = g.Tree(true).ToList();
                    foreach (var x in all) foreach (var c in x._comps.ToArray()) if (c is MonoBehaviour mb && mb._awoken && !x._asset) Call(mb, "OnDestroy");
                    foreach (var x in all)
                    {
                        x._destroyed = true;
                        foreach (var c in x._comps) { c._destroyed = true; if (c is MonoBehaviour mb) behaviours.Remove(mb); }
                    }
                    g._tr.parent?._children.Remove(g._tr);
                    invokes.RemoveAll(i => i.mb._destroyed);
                    break;
                case Transform _: Debug.LogError("Destroying the transform component is not allowed."); break;
                case Component c:
                    if (c is MonoBehaviour m)
                    {
                        foreach (var r in coroutines.Where(r => r.owner == m).ToArray()) r.Stop();
                        if (m._live) Disable(m);
                        if (m._awoken) Call(m, "OnDestroy");
                        behaviours.Remove(m);
                        invokes.RemoveAll(i => i.mb == m);
                    }
                    c._go?._comps.Remove(c);
                    c._destroyed = true;
                    break;
                default:
                    if (o is ScriptableObject) { Call(o, "OnDisable"); Call(o, "OnDestroy"); }
                    o._destroyed = true;
                    break;
            }
        }
    }
}
