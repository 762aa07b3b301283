// Part of the stand-in for the Unity engine: meshes, materials, shaders and renderers (values kept, nothing drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold }
    public enum TextAlignment { Left, Center }
    public enum TextAnchor { UpperLeft, UpperCenter, MiddleCenter }

    public class Shader : Object
    {
        static readonly Dictionary<string, object> s_globals = new Dictionary<string, object>();
        /// <summary>
        /// Any name gives a new shader here, where Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static void SetGlobalFloat(string name, float value) => s_globals[name] = value;
        public static void SetGlobalColor(string name, Color value) => s_globals[name] = value;
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            foreach (var p in source.m_props) m_props[p.Key] = p.Value;
        }
        public Shader shader { get; set; }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetTexture(string name, Texture value) => m_props[name] = value;
        public Texture GetTexture(string name) => m_props.TryGetValue(name, out var v) ? v as Texture : null;
        public void SetColor(string name, Color value) => m_props[name] = value;
        public void SetFloat(string name, float value) => m_props[name] = value;
    }

    public static class Graphics
    {
        /// <summary>
        /// Both Blit overloads do nothing here, where Unity renders the source into the
        /// destination.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public class Mesh : Object
    {
        /// <summary>
        /// These arrays are handed out by reference, so changing one changes the mesh. Unity's
        /// getters return copies.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Vector2[] uv3 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Bounds bounds { get; set; }
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        Mesh m_mesh;
        bool m_own;
        // As in the engine, reading mesh gives this filter its own copy of a shared mesh.
        public Mesh mesh
        {
            get
            {
                if (m_mesh == null || !m_own) { var c = m_mesh == null ? new Mesh() : Object.Instantiate(m_mesh); c.name = m_mesh?.name ?? ""; m_mesh = c; m_own = true; }
                return m_mesh;
            }
            set { m_mesh = value; m_own = true; }
        }
        public Mesh sharedMesh { get => m_mesh; set { m_mesh = value; m_own = false; } }
    }

    public class Renderer : Component
    {
        Material m_material;
        bool m_own;
        // As in the engine, reading material gives this renderer its own copy of a material it was given.
        public Material material
        {
            get { if (m_material != null && !m_own) { m_material = new Material(m_material); m_own = true; } return m_material; }
            set { m_material = value; m_own = false; }
        }
        /// <summary>
        /// The size is only scaled, so rotation is ignored, where Unity gives the box that holds
        /// the rotated mesh.
        /// </summary>
        public virtual Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                var b = mf?.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
                var s = transform.lossyScale;
                return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, new Vector3(System.Math.Abs(s.x), System.Math.Abs(s.y), System.Math.Abs(s.z))));
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return new Bounds(transform.position, Vector3.zero);
                var s = transform.lossyScale; var b = sprite.bounds;
                return new Bounds(transform.position, Vector3.Scale(b.size, s));
            }
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_positions = new Vector3[2];
        public int positionCount { get => m_positions.Length; set => System.Array.Resize(ref m_positions, value); }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1;
        public float endWidth { get; set; } = 1;
        public void SetPosition(int index, Vector3 position)
        {
            // An index past the end grows the array here, where Unity reports an out-of-bounds
            // error.
            if (index >= m_positions.Length) positionCount = index + 1;
            m_positions[index] = position;
        }
    }

    public class TextMesh : Component
    {
        // As in the engine, a text mesh comes with a MeshRenderer that holds its font's material.
        internal override void OnAttached()
        {
            if (GetComponent<MeshRenderer>() == null) gameObject.AddComponent<MeshRenderer>().material = new Material(Shader.Find("GUI/Text Shader"));
        }
        public string text { get; set; } = "";
        public TextAlignment alignment { get; set; }
        public TextAnchor anchor { get; set; }
        public float characterSize { get; set; } = 1;
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
    }
}
