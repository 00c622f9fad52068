// Stand-in for the Unity engine (UnityEngine), not the engine itself: a plain object model with
// no renderer, physics or scenes, just what the plug-in, the tests and the example call.
// Engine.RunFrame is the stand-in's own hook for the game loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; } = "";

        static bool Alive(Object o) => (object)o != null && !o.destroyed;

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b) => !Alive(a) && !Alive(b) || ReferenceEquals(a, b) && Alive(a);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Destruction happens at once, within the call: OnDestroy runs and the object compares
        /// equal to null straight after, unlike Unity, which delays the destruction until later in
        /// the current frame.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (!Alive(o)) return;
            if (o is GameObject go) go.DestroyTree();
            else if (o is Component c) c.DestroyComponent();
            else o.destroyed = true;
        }

        /// Clones the original's GameObject with its children and components. Each component is a
        /// fresh instance carrying the original's value, string and object-reference fields;
        /// references into the original's hierarchy point at the clone's counterparts.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            // Unlike Unity, which copies serialized fields only, this copies every instance field
            // that holds a value type, a string or an Object, private ones included, so a private
            // reference such as an item's weapon points at the clone's own component; fields of
            // other reference types, such as lists or SyncVars, keep the fresh component's initial
            // value. Awake reaches every clone behaviour even on an inactive object, where Unity
            // waits until it becomes active.
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            var map = new Dictionary<Object, Object>();
            Transform clone = CloneTree(source.transform, map);
            clone.gameObject.name = source.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
            clone.SetParent(parent, false);
            clone.position = position;
            clone.rotation = rotation;
            foreach (MonoBehaviour b in map.Values.OfType<MonoBehaviour>().ToList()) b.Send("Awake");
            return (T)map[original];
        }

        static Transform CloneTree(Transform from, Dictionary<Object, Object> map)
        {
            var go = new GameObject(from.gameObject.name) { layer = from.gameObject.layer };
            go.SetActive(from.gameObject.activeSelf);
            map[from.gameObject] = go;
            map[from] = go.transform;
            go.transform.localPosition = from.localPosition;
            go.transform.localScale = from.localScale;
            go.transform.rotation = from.rotation;
            foreach (Component c in from.gameObject.components) map[c] = go.AddComponent(c.GetType(), false);
            foreach (Transform child in from.children.ToList()) CloneTree(child, map).SetParent(go.transform, false);
            return go.transform;
        }

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(from);
                    if (value is Object o) f.SetValue(to, map.TryGetValue(o, out Object mine) ? mine : o);
                    else if (f.FieldType.IsValueType || f.FieldType == typeof(string)) f.SetValue(to, value);
                }
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public int layer;
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Live.Add(this);
        }

        public void SetActive(bool value) => activeSelf = value;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T), true);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal Component AddComponent(Type type, bool awake)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (awake) c.Send("Awake");
            return c;
        }

        internal void DestroyTree()
        {
            foreach (Transform child in transform.children.ToList()) child.gameObject.DestroyTree();
            foreach (Component c in components.ToList()) c.DestroyComponent();
            transform.SetParent(null, false);
            destroyed = transform.destroyed = true;
            Live.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.components.OfType<T>());
            foreach (Transform child in t.children) Collect(child, includeInactive, found);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        internal void DestroyComponent()
        {
            if (this is MonoBehaviour) Send("OnDestroy");
            destroyed = true;
            gameObject.components.Remove(this);
        }

        // Awake, Update and OnDestroy are found by name, as Unity does.
        internal void Send(string message)
        {
            if (!(this is MonoBehaviour)) return;
            for (Type t = GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                return;
            }
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Only a flag: changing it sends no OnEnable or OnDisable, unlike Unity; RunFrame just
        /// skips Update for a disabled behaviour.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour { }

    /// The stand-in's own hook, not Unity's: the host runs the game's frames through it.
    public static class Engine
    {
        /// Runs one frame of the given length: Time.time advances and Update runs on every live,
        /// enabled behaviour.
        public static void RunFrame(float seconds)
        {
            // Only Update is sent; unlike Unity, Start, LateUpdate and FixedUpdate are never
            // called.
            Time.time += seconds;
            foreach (GameObject go in GameObject.Live.ToList())
                foreach (Component c in go.components.ToList())
                    if (c && c is Behaviour { enabled: true } && go.activeInHierarchy) c.Send("Update");
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    /// Position is the parent's position plus its lossy scale times localPosition; rotation is
    /// kept, not applied.
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays) position = world;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 d = point - position, s = lossyScale;
            return new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
        }
    }

    public record struct Vector2(float x, float y)
    {
        public static Vector2 operator *(Vector2 v, float f) => new Vector2(v.x * f, v.y * f);
    }

    /// <summary>
    /// Equality is the record's exact field comparison, unlike Unity, whose == counts vectors
    /// within a tiny distance of each other as equal.
    /// </summary>
    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 zero => default;
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 right => new Vector3(1, 0, 0);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : zero;
        public void Normalize() => this = normalized;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(MathF.Min(a.x, b.x), MathF.Min(a.y, b.y), MathF.Min(a.z, b.z));
        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(MathF.Max(a.x, b.x), MathF.Max(a.y, b.y), MathF.Max(a.z, b.z));
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", x, y, z);
    }

    public record struct Quaternion(float x, float y, float z, float w)
    {
        public static Quaternion identity => new Quaternion(0, 0, 0, 1);
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 min => center - size * 0.5f;
        public Vector3 max => center + size * 0.5f;

        public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        public void Encapsulate(Bounds other) { Encapsulate(other.min); Encapsulate(other.max); }
        void SetMinMax(Vector3 lo, Vector3 hi) { center = (lo + hi) * 0.5f; size = hi - lo; }
    }

    public record struct Color(float r, float g, float b, float a = 1f);

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public static float Min(float a, float b) => MathF.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Max(float a, float b) => MathF.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static int RoundToInt(float f) => (int)MathF.Round(f);
        public static float Abs(float f) => MathF.Abs(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
    }

    public static class Random
    {
        static readonly System.Random Rng = new System.Random();

        /// Both ends included.
        public static float Range(float min, float max) => min + (max - min) * Rng.Next(16777217) / 16777216f;

        /// The top excluded.
        public static int Range(int min, int max) => max > min ? Rng.Next(min, max) : min;

        public static Vector2 insideUnitCircle
        {
            get
            {
                Vector2 v;
                do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (v.x * v.x + v.y * v.y > 1f);
                return v;
            }
        }
    }

    public static class ColorUtility
    {
        /// Takes #RRGGBB and #RRGGBBAA.
        public static bool TryParseHtmlString(string html, out Color color)
        {
            // Only these two forms parse; Unity also accepts the short #RGB and #RGBA forms and
            // colour names such as red, for which this stub returns false.
            color = default;
            if (html == null || (html.Length != 7 && html.Length != 9) || html[0] != '#'
                || !uint.TryParse(html.AsSpan(1), NumberStyles.AllowHexSpecifier, null, out uint v)) return false;
            if (html.Length == 7) v = v << 8 | 0xFF;
            color = new Color((v >> 24) / 255f, (v >> 16 & 0xFF) / 255f, (v >> 8 & 0xFF) / 255f, (v & 0xFF) / 255f);
            return true;
        }
    }

    public class Mesh : Object
    {
        List<Vector3> _vertices = new List<Vector3>();
        List<Vector2> _uvs = new List<Vector2>();
        List<int> _triangles = new List<int>();
        public Bounds bounds { get; private set; }
        public Vector3[] normals { get; private set; }

        public void SetVertices(List<Vector3> vertices) => _vertices = new List<Vector3>(vertices);
        public void SetUVs(int channel, List<Vector2> uvs) => _uvs = new List<Vector2>(uvs);
        public void SetTriangles(List<int> triangles, int submesh) => _triangles = new List<int>(triangles);

        public void RecalculateBounds()
        {
            Bounds b = _vertices.Count > 0 ? new Bounds(_vertices[0], Vector3.zero) : default;
            foreach (Vector3 v in _vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Count];
            for (int i = 0; i + 2 < _triangles.Count; i += 3)
            {
                int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
                Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Behaviour
    {
        public Material sharedMaterial;

        /// Hands out this renderer's own copy, made on first use, as Unity does.
        public Material[] materials
        {
            // One material slot only: the getter returns at most one element and the setter keeps
            // just the first, unlike Unity, which keeps the renderer's whole array.
            get
            {
                if (sharedMaterial != null && sharedMaterial.owner != this)
                    sharedMaterial = new Material(sharedMaterial) { owner = this };
                return sharedMaterial == null ? new Material[0] : new[] { sharedMaterial };
            }
            set => sharedMaterial = value.FirstOrDefault();
        }

        /// The MeshFilter's mesh bounds, placed and scaled by this transform.
        public Bounds bounds
        {
            // Rotation plays no part here, unlike Unity, whose world bounds enclose the rotated
            // mesh.
            get
            {
                Bounds local = GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? default;
                Vector3 s = transform.lossyScale;
                Vector3 size = Vector3.Scale(s, local.size);
                return new Bounds(transform.position + Vector3.Scale(s, local.center),
                    new Vector3(MathF.Abs(size.x), MathF.Abs(size.y), MathF.Abs(size.z)));
            }
        }
    }

    public class MeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }
    public class LineRenderer : Renderer { }
    public class TrailRenderer : Renderer { }
    public class Canvas : Behaviour { }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        static readonly Shader[] Known =
        {
            new Shader("Game/Item", "_BaseColor", "_BaseMap", "_Cookness", "_Use_Skin", "_Rainbow_Skin"),
            new Shader("Universal Render Pipeline/Lit", "_BaseColor", "_BaseMap"),
            new Shader("Standard", "_Color", "_MainTex"),
        };

        internal readonly HashSet<int> properties;

        Shader(string name, params string[] properties)
        {
            this.name = name;
            this.properties = properties.Select(PropertyToID).ToHashSet();
        }

        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out int id)) Ids[name] = id = Ids.Count + 1;
            return id;
        }

        /// <summary>
        /// Only the three shaders listed above are found and any other name gives null, while Unity
        /// finds any shader included in the build.
        /// </summary>
        public static Shader Find(string name) => Known.FirstOrDefault(s => s.name == name);
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> _values = new Dictionary<int, object>();
        internal Renderer owner;
        public Shader shader { get; }

        public Material(Shader shader) => this.shader = shader;

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _values = new Dictionary<int, object>(source._values);
        }

        public bool HasProperty(int id) => shader != null && shader.properties.Contains(id);
        public void SetColor(int id, Color value) => _values[id] = value;
        public void SetTexture(int id, Texture value) => _values[id] = value;
        public void SetFloat(int id, float value) => _values[id] = value;
        public Color GetColor(int id) => Get<Color>(id);
        public Texture GetTexture(int id) => Get<Texture>(id);
        public float GetFloat(int id) => Get<float>(id);
        /// <summary>
        /// A property never set reads as the type's default (a zero Color, null, 0f), whereas Unity
        /// returns the shader's default for that property.
        /// </summary>
        T Get<T>(int id) => _values.TryGetValue(id, out object v) ? (T)v : default;
    }

    public class Texture : Object { }

    public enum TextureFormat { RGBA32 }

    public class Texture2D : Texture
    {
        readonly Color[] _pixels;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) => _pixels = new Color[width * height];
        public void SetPixels(Color[] colors) => colors.CopyTo(_pixels, 0);

        /// Nothing to upload: the stand-in has no GPU.
        public void Apply() { }
    }
}
