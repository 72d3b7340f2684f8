// Stand-in for UnityEngine.AddressableAssets.Addressables (Addressables package): assets from files under ContentPath/Addressables, blank placeholders for missing art; a GameObject key with a JSON file is an object tree (placeholder course parts); a download copies a key's files into Caching.defaultCache.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.Host;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public class InvalidKeyException : Exception
    {
        public InvalidKeyException(object key, Type type) : base($"InvalidKeyException: No Location found for Key={key}, Type={type}") { }
    }

    public static class Addressables
    {
        static string Root => Path.Combine(HostSettings.ContentPath, "Addressables");

        public static AsyncOperationHandle InitializeAsync() => new AsyncOperationHandle(new Operation(true, null));

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            object result = null; Exception error = null;
            try { result = Assets(File(key.ToString()), key.ToString(), typeof(TObject)).First(); }
            catch (Exception e) { error = e; }
            return new AsyncOperationHandle<TObject>(new Operation(result, error));
        }

        // A label: the files in its folder and its own file, and the files in the folder of its layout (a hole's minimap images);
        // JSON files are GameObjects (object trees), other files TextAssets.
        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback)
        {
            string k = key.ToString();
            IList<TObject> result = null; Exception error = null;
            try
            {
                var files = Files(k).Where(f => typeof(TObject) == typeof(TextAsset) ? !f.EndsWith(".json") : typeof(TObject) != typeof(GameObject) || f.EndsWith(".json")).ToList();
                if (files.Count == 0) throw new InvalidKeyException(k, typeof(TObject));
                result = files.SelectMany(f => Assets(f, Path.GetFileNameWithoutExtension(f), typeof(TObject))).Cast<TObject>().ToList();
            }
            catch (Exception e) { error = e; }
            return new AsyncOperationHandle<IList<TObject>>(new Operation(result, error, () => { if (result != null) foreach (var a in result) callback?.Invoke(a); }));
        }

        static List<string> Files(string key)
        {
            IEnumerable<string> In(string k) => Directory.Exists(Path.Combine(Root, k)) ? Directory.GetFiles(Path.Combine(Root, k)).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
            var files = In(key).ToList();
            if (File(key) is string f && !Directory.Exists(f))
            {
                files.Add(f);
                if (f.EndsWith(".json") && JToken.Parse(System.IO.File.ReadAllText(f)) is JObject o && o["layout"] != null) files.AddRange(In((string)o["layout"]));
            }
            return files;
        }

        // The download cache: a key's files, copied into <cache>/<key> by a download.
        static string Cached(object key) => Path.Combine(Caching.defaultCache.path, key.ToString());

        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key) =>
            new AsyncOperationHandle<long>(new Operation(Directory.Exists(Cached(key)) ? 0L : Files(key.ToString()).Sum(f => new FileInfo(f).Length), null));

        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false)
        {
            var files = Files(key.ToString());
            if (files.Count > 0) Directory.CreateDirectory(Cached(key));
            foreach (var f in files) System.IO.File.Copy(f, Path.Combine(Cached(key), Path.GetFileName(f)), true);
            return new AsyncOperationHandle(new Operation(null, null));
        }

        public static AsyncOperationHandle<bool> ClearDependencyCacheAsync(object key, bool autoReleaseHandle)
        {
            if (Directory.Exists(Cached(key))) Directory.Delete(Cached(key), true);
            return new AsyncOperationHandle<bool>(new Operation(true, null));
        }

        public static void Release(AsyncOperationHandle handle) { if (handle.op != null) handle.op.Released = true; }
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release((AsyncOperationHandle)handle);

        static string File(string key)
        {
            string full = Path.Combine(Root, key), dir = Path.GetDirectoryName(full);
            return System.IO.File.Exists(full) ? full : Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(full) + ".*").FirstOrDefault() : null;
        }

        static IEnumerable<object> Assets(string file, string name, Type type) =>
            type == typeof(GameObject) && file != null && file.EndsWith(".json") ? Tree(JToken.Parse(System.IO.File.ReadAllText(file)), null) : new[] { Load(file, name, type) };

        // An array of root nodes, or {"layout": key of such a file, "prefix": text for each '*' in its names, "hole": text for each '#'}.
        // A node: name, layer, tag, pos [x,y,z], ground (flat rectangles [material, x0, z0, x1, z1, y?, step?] as one mesh, a submesh
        // each; with a step, a grid of vertices about step apart, as a modelled green has), children, add ({component type: {field:
        // a node's name under it, or a value}}; other fields filled as a prefab's).
        static IEnumerable<GameObject> Tree(JToken t, JObject names)
        {
            if (t is JObject o && o["layout"] != null) return Tree(JToken.Parse(System.IO.File.ReadAllText(File((string)o["layout"]))), o);
            return t.Select(n => Node((JObject)n, names, null)).ToList();
        }

        static GameObject Node(JObject n, JObject names, Transform parent)
        {
            string Name(string s) => s.Replace("*", (string)names?["prefix"] ?? "").Replace("#", (string)names?["hole"] ?? "");
            var go = new GameObject(Name((string)n["name"]), true, false) { tag = (string)n["tag"] ?? "Untagged" };
            if (n["layer"] != null) go.layer = LayerMask.NameToLayer((string)n["layer"]);
            go.transform.SetParent(parent, false);
            if (n["pos"] is JArray p) go.transform.position = new Vector3((float)p[0], (float)p[1], (float)p[2]);
            if (n["ground"] is JArray g)
            {
                var v = new List<Vector3>(); var mesh = new Mesh();
                var quads = g.Select(r => HostMeshes.Grid(v, r.Count() > 5 ? (float)r[5] : 0, (float)r[1], (float)r[2], (float)r[3], (float)r[4], r.Count() > 6 ? (float)r[6] : 0)).ToList();
                mesh.vertices = v.ToArray();
                for (int s = 0; s < quads.Count; s++) mesh.SetTriangles(quads[s], s);
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                go.AddComponent<MeshCollider>().sharedMesh = mesh;
                go.AddComponent<MeshRenderer>().sharedMaterials = g.Select(r => new Material((Shader)null) { name = (string)r[0] }).ToArray();
            }
            foreach (JObject c in n["children"] ?? new JArray()) Node(c, names, go.transform);
            foreach (var add in (n["add"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                var c = go.AddComponent(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(add.Name)).First(x => x != null));
                foreach (var fv in ((JObject)add.Value).Properties())
                {
                    var f = c.GetType().GetField(fv.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    var part = fv.Value.Type == JTokenType.String ? go.GetComponentsInChildren<Transform>(true).First(x => x.name == Name((string)fv.Value)) : null;
                    f.SetValue(c, part == null ? fv.Value.ToObject(f.FieldType) : f.FieldType == typeof(GameObject) ? part.gameObject : (object)part.GetComponent(f.FieldType));
                }
                HostObjects.Fill(c, go, 0, null);
            }
            return go;
        }

        // TextAsset and ScriptableObject (JSON) come from the file; the game's own data without a file fails; art without a file is a blank placeholder.
        static object Load(string file, string name, Type type)
        {
            Object asset;
            bool so = typeof(ScriptableObject).IsAssignableFrom(type);
            if (file == null && (type == typeof(TextAsset) || so && type.Assembly != typeof(Addressables).Assembly)) throw new InvalidKeyException(name, type);
            if (type == typeof(TextAsset)) asset = new TextAsset(System.IO.File.ReadAllBytes(file));
            else if (so && file != null) asset = (Object)typeof(JsonUtility).GetMethod(nameof(JsonUtility.FromJson)).MakeGenericMethod(type).Invoke(null, new object[] { System.IO.File.ReadAllText(file) });
            else if (so) asset = ScriptableObject.CreateInstance(type);
            else if (type == typeof(GameObject)) asset = new GameObject(name, true, false);
            else if (typeof(Component).IsAssignableFrom(type)) return HostObjects.Build(type, name, true).GetComponent(type);
            else if (type.IsAssignableFrom(typeof(Texture2D))) asset = new Texture2D(1, 1);
            else asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }
    }
}
