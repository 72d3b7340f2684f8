// Stand-in for Unity's renderers, Material, Shader, Sprite, Canvas and CanvasGroup (Unity engine): inert, storing what is set.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        Material[] shared = new Material[1];
        bool instanced;
        public Material sharedMaterial { get => shared.Length > 0 ? shared[0] : null; set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; instanced = false; } }
        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set { shared = (Material[])(value ?? new Material[0]).Clone(); instanced = false; } }
        public Material material
        {
            get { if (shared.Length == 0) shared = new Material[1]; if (!instanced || shared[0] == null) { shared[0] = shared[0] == null ? new Material((Shader)null) : new Material(shared[0]); instanced = true; } return shared[0]; }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { if (!instanced) { for (int i = 0; i < shared.Length; i++) shared[i] = shared[i] == null ? new Material((Shader)null) : new Material(shared[i]); instanced = true; } return (Material[])shared.Clone(); }
            set => sharedMaterials = value;
        }
        public int sortingOrder { get; set; }
        protected virtual Mesh BoundsMesh { get { var f = GetComponent<MeshFilter>(); return f != null ? f.sharedMesh : null; } }
        public Bounds bounds
        {
            get
            {
                var m = BoundsMesh;
                if (m == null) return new Bounds(transform.position, Vector3.zero);
                return Collider.WorldBounds(transform, m.bounds.center, m.bounds.extents);
            }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        protected override Mesh BoundsMesh => sharedMesh;
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = new Color(1, 1, 1, 1);
        public bool flipY { get; set; }
    }

    public class LineRenderer : Renderer
    {
        internal List<Vector3> pts = new List<Vector3>();
        public int positionCount { get => pts.Count; set { while (pts.Count < value) pts.Add(Vector3.zero); if (value >= 0 && value < pts.Count) pts.RemoveRange(value, pts.Count - value); } }
        public void SetPosition(int index, Vector3 p) => pts[index] = p;
        public Vector3 GetPosition(int index) => pts[index];
        /// <summary>
        /// This replaces the whole list, so positionCount becomes positions.Length, unlike Unity,
        /// which copies only up to the current positionCount and leaves the count as it is.
        /// </summary>
        public void SetPositions(Vector3[] positions) { pts = new List<Vector3>(positions); }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = new Color(1, 1, 1, 1);
        public Color endColor { get; set; } = new Color(1, 1, 1, 1);
        public bool loop { get; set; }
    }

    public class TrailRenderer : Renderer
    {
        /// <summary>
        /// Nothing adds points as the object moves, unlike Unity, which records the trail while
        /// emitting; only AddPosition fills this list.
        /// </summary>
        List<Vector3> pts = new List<Vector3>();
        public bool emitting { get; set; } = true;
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = new Color(1, 1, 1, 1);
        public Color endColor { get; set; } = new Color(1, 1, 1, 1);
        public int positionCount => pts.Count;
        public Vector3 GetPosition(int index) => pts[index];
        public void AddPosition(Vector3 p) => pts.Add(p);
        public void Clear() => pts.Clear();
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();
        public int renderQueue { get; set; } = 2000;
        /// <summary>
        /// Returns a new Shader for any name, unlike Unity, which returns null when no shader of
        /// that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) { lock (ids) { if (!ids.TryGetValue(name, out int i)) ids[name] = i = ids.Count + 1; return i; } }
        public static void SetGlobalFloat(string name, float v) => globals[PropertyToID(name)] = v;
        public static void SetGlobalFloat(int id, float v) => globals[id] = v;
        public static void SetGlobalInteger(string name, int v) => globals[PropertyToID(name)] = (float)v;
        public static void SetGlobalVector(string name, Vector4 v) => globals[PropertyToID(name)] = v;
        public static void SetGlobalMatrix(string name, Matrix4x4 v) => globals[PropertyToID(name)] = v;
    }

    public class Material : Object
    {
        // Lists, so that Instantiate's field copy gives the clone its own properties.
        List<(int id, object v)> props = new List<(int, object)>();
        int queue = -1;
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; queue = source.queue;
            props = new List<(int, object)>(source.props);
        }
        public Shader shader { get; set; }
        public int renderQueue { get => queue >= 0 ? queue : shader != null ? shader.renderQueue : 2000; set => queue = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        static int Id(string n) => Shader.PropertyToID(n);
        int Find(int id) => props.FindIndex(p => p.id == id);
        void SetProperty(int id, object v) { int i = Find(id); if (i >= 0) props[i] = (id, v); else props.Add((id, v)); }
        T GetProperty<T>(int id) { int i = Find(id); return i >= 0 && props[i].v is T t ? t : default; }
        /// <summary>
        /// True only for properties already set on this material, unlike Unity, which asks whether
        /// the material's shader declares the property.
        /// </summary>
        public bool HasProperty(string name) => Find(Id(name)) >= 0;
        public bool HasProperty(int id) => Find(id) >= 0;
        public void SetFloat(string name, float v) => SetProperty(Id(name), v);
        public void SetFloat(int id, float v) => SetProperty(id, v);
        public float GetFloat(string name) => GetProperty<float>(Id(name));
        public float GetFloat(int id) => GetProperty<float>(id);
        public void SetInt(string name, int v) => SetProperty(Id(name), (float)v);
        public void SetInteger(string name, int v) => SetProperty(Id(name), (float)v);
        public int GetInt(string name) => (int)GetProperty<float>(Id(name));
        public void SetColor(string name, Color v) => SetProperty(Id(name), v);
        public void SetColor(int id, Color v) => SetProperty(id, v);
        public Color GetColor(string name) => HasProperty(name) ? GetProperty<Color>(Id(name)) : new Color(1, 1, 1, 1);
        public void SetVector(string name, Vector4 v) => SetProperty(Id(name), v);
        public void SetVector(int id, Vector4 v) => SetProperty(id, v);
        public void SetTexture(string name, Texture v) => SetProperty(Id(name), v);
        public void SetTexture(int id, Texture v) => SetProperty(id, v);
        public Texture GetTexture(string name) => GetProperty<Texture>(Id(name));
        public Texture GetTexture(int id) => GetProperty<Texture>(id);
        public void SetFloatArray(string name, float[] v) => SetProperty(Id(name), v.Clone());
        public void SetFloatArray(string name, List<float> v) => SetProperty(Id(name), v.ToArray());
    }

    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        public Bounds bounds => new Bounds(new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0), new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        // pivot is given as a fraction of the rect and kept in pixels, as Unity does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border };
    }

    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum GraphicsDeviceType { Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        /// <summary>
        /// Returns a fresh blank 4x4 sprite for any name, unlike Unity, which returns null when the
        /// atlas holds no sprite of that name.
        /// </summary>
        public Sprite GetSprite(string name)
        {
            var s = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            s.name = name;
            return s;
        }
    }
}
