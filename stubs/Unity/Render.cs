// Stand-in for the Unity engine's render objects. Nothing is drawn: materials keep their
// properties, meshes their data and bounds, textures their size and pixels, lights, trails, lines
// and particles their fields.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public class Shader : Object
    {
        public string[] properties = new string[0];
        // The shaders the engine ships; the game's own come through Addressables.
        static readonly Dictionary<string, Shader> builtIn = new Dictionary<string, Shader>
        {
            ["Sprites/Default"] = new Shader { name = "Sprites/Default", properties = new[] { "_MainTex", "_Color" } },
            ["UI/Default"] = new Shader { name = "UI/Default", properties = new[] { "_MainTex", "_Color" } },
            ["Standard"] = new Shader { name = "Standard", properties = new[] { "_MainTex", "_Color" } },
        };
        /// <summary>
        /// Any other name gives null here, while Unity also finds shaders that are included in the
        /// build.
        /// </summary>
        public static Shader Find(string name) => builtIn.TryGetValue(name, out var s) ? s : null;
    }

    public class Material : Object
    {
        public Shader shader;
        public int renderQueue = 2000;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; name = shader ? shader.name : "Material"; }

        public bool HasProperty(string p) => values.ContainsKey(p) || shader && shader.properties.Contains(p);
        public void SetColor(string p, Color c) => values[p] = c;
        public Color GetColor(string p) => values.TryGetValue(p, out var v) && v is Color c ? c : Color.clear;
        public void SetFloat(string p, float f) => values[p] = f;
        public void SetTexture(string p, Texture t) => values[p] = t;
        public Texture GetTexture(string p) => values.TryGetValue(p, out var v) ? v as Texture : null;
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void EnableKeyword(string k) => keywords.Add(k);
    }

    public class Mesh : Object
    {
        public IndexFormat indexFormat;
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector4[] tangents = new Vector4[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public int subMeshCount = 1;
        public Bounds bounds;
        public int vertexCount => vertices.Length;

        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        /// <summary>
        /// The channel is ignored and uv is always replaced, while in Unity channel 1 and above
        /// write the mesh's other UV sets.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> u) => uv = u.ToArray();
        /// <summary>
        /// The submesh is ignored and the whole triangle list is replaced, while Unity sets only
        /// that submesh's indices.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                var f = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }
        /// <summary>
        /// The tangents are left as zero vectors, while Unity computes them from the mesh's normals
        /// and UVs.
        /// </summary>
        public void RecalculateTangents() => tangents = new Vector4[vertices.Length];

        // A primitive's mesh: its corners are enough for bounds.
        internal static Mesh Primitive(PrimitiveType type)
        {
            float h = type == PrimitiveType.Capsule ? 1f : 0.5f;
            var m = new Mesh { name = type.ToString() };
            var v = new List<Vector3>();
            foreach (var x in new[] { -0.5f, 0.5f }) foreach (var y in new[] { -h, h }) foreach (var z in new[] { -0.5f, 0.5f })
                v.Add(new Vector3(x, y, type == PrimitiveType.Quad ? 0 : z));
            m.SetVertices(v);
            m.RecalculateBounds();
            return m;
        }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public int width, height;
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
        public int anisoLevel = 1;
    }

    public class Texture2D : Texture
    {
        public TextureFormat format;
        public bool mipChain;
        internal Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            name = "";
            this.format = format; this.mipChain = mipChain;
            Resize(width, height);
        }

        internal void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }

        static Texture2D white;
        public static Texture2D whiteTexture
        {
            get
            {
                if (white) return white;
                white = new Texture2D(4, 4) { name = "UnityWhite" };
                white.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
                return white;
            }
        }

        public Color[] GetPixels(int x, int y, int w, int h)
        {
            var r = new Color[w * h];
            for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) r[j * w + i] = pixels[(y + j) * width + x + i];
            return r;
        }
        public void SetPixels(Color[] c) => pixels = (Color[])c.Clone();
        public void Apply() { }
    }

    public static class ImageConversion
    {
        // Reads the PNG's size from its IHDR chunk; the pixels stay blank, since nothing is drawn.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            // Only PNG data is accepted, so JPEG data gives false here, while Unity decodes JPEG
            // as well.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            int Big(int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
            tex.Resize(Big(16), Big(20));
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public Vector2 pivot;
        public Rect textureRect => rect;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture ? texture.name : "" };
    }

    public class Renderer : Behaviour
    {
        public Material[] sharedMaterials = new Material[0];
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set => sharedMaterials = new[] { value };
        }
        protected virtual Mesh DrawnMesh => GetComponent<MeshFilter>()?.sharedMesh;
        // World bounds of the drawn mesh, from its corners.
        public Bounds bounds
        {
            get
            {
                var mesh = DrawnMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                // Only the min and max corners are transformed, so under rotation the box can be
                // smaller than Unity's, which encloses all eight transformed corners of the mesh
                // bounds.
                var b = new Bounds(transform.TransformPoint(mesh.bounds.min), Vector3.zero);
                b.Encapsulate(transform.TransformPoint(mesh.bounds.max));
                return b;
            }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform rootBone;
        public bool updateWhenOffscreen;
        protected override Mesh DrawnMesh => sharedMesh;
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f, startWidth = 1f, endWidth = 1f, widthMultiplier = 1f, minVertexDistance = 0.1f;
    }

    public class LineRenderer : Renderer
    {
        public bool useWorldSpace = true;
        public float widthMultiplier = 1f;
        public AnimationCurve widthCurve;
        public int numCapVertices;
        public Color startColor = Color.white, endColor = Color.white;
        Vector3[] points = new Vector3[2];
        public int positionCount { get => points.Length; set => System.Array.Resize(ref points, value); }
        public void SetPosition(int i, Vector3 p) => points[i] = p;
    }

    public enum LightType { Spot, Directional, Point }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float range = 10f, intensity = 1f;
    }

    public enum ParticleSystemScalingMode { Hierarchy, Local, Shape }

    public class ParticleSystem : Component
    {
        internal bool emissionEnabled = true;
        internal ParticleSystemScalingMode scaling = ParticleSystemScalingMode.Local;
        public EmissionModule emission => new EmissionModule { ps = this };
        public MainModule main => new MainModule { ps = this };
        public struct EmissionModule
        {
            internal ParticleSystem ps;
            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
        }
        public struct MainModule
        {
            internal ParticleSystem ps;
            public ParticleSystemScalingMode scalingMode { get => ps.scaling; set => ps.scaling = value; }
        }
    }

    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
    }

    public class Animator : Behaviour { }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public bool isLooping;
    }
}
