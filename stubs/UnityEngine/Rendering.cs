// Stands in for Unity's engine rendering types (Shader, Material, Mesh, renderers, Camera, Light, Canvas, GL, Graphics): state kept, nothing drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }
}

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name)
        {
            // An unknown name gives a new, empty shader here, so this never returns null as Unity
            // does for a shader it cannot find.
            if (!s_Shaders.TryGetValue(name, out Shader s) || !s)
            {
                s = new Shader { name = name };
                s_Shaders[name] = s;
            }
            return s;
        }
    }

    public class Material : Object
    {
        private Dictionary<string, object> m_Props = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            m_Props = new Dictionary<string, object>(source.m_Props);
            name = source.name;
        }

        internal override Object CloneAsset()
        {
            Material m = (Material)base.CloneAsset();
            m.m_Props = new Dictionary<string, object>(m_Props);
            return m;
        }

        public Shader shader { get; set; }
        public Color color { get { return m_Props.TryGetValue("_Color", out object c) ? (Color)c : Color.white; } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetColor(string name, Color value) { m_Props[name] = value; }
        public void SetTexture(string name, Texture value) { m_Props[name] = value; }
        public Texture GetTexture(string name) { return m_Props.TryGetValue(name, out object t) ? t as Texture : null; }
        public bool SetPass(int pass) { return true; }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value) { m_Floats[name] = value; }
    }

    public enum MeshTopology
    {
        Triangles = 0
    }

    public struct BoneWeight
    {
        public float weight0;
        public float weight1;
        public float weight2;
        public float weight3;
        public int boneIndex0;
        public int boneIndex1;
        public int boneIndex2;
        public int boneIndex3;
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
    }

    public class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Color[] m_Colors = new Color[0];
        private int[] m_Triangles = new int[0];

        public Vector2[] uv { get; set; } = new Vector2[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public int subMeshCount { get; set; } = 1;

        public void SetVertices(List<Vector3> inVertices) { m_Vertices = inVertices.ToArray(); }
        public void SetColors(List<Color> inColors) { m_Colors = inColors.ToArray(); }
        /// <summary>
        /// topology and submesh are ignored: the indices always replace the one triangle list,
        /// while Unity sets the given submesh.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { m_Triangles = indices; }

        /// <summary>Joins the meshes' vertices, uvs, colours, weights and triangles into this one.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            List<Vector3> v = new List<Vector3>();
            List<Vector2> u = new List<Vector2>();
            List<Color> c = new List<Color>();
            List<BoneWeight> w = new List<BoneWeight>();
            List<int> t = new List<int>();
            // useMatrices is ignored and no instance carries a transform, so vertices are copied
            // as they are; Unity transforms them when it is true.
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null) continue;
                int offset = v.Count;
                foreach (int i in ci.mesh.m_Triangles) t.Add(i + offset);
                v.AddRange(ci.mesh.m_Vertices);
                u.AddRange(ci.mesh.uv);
                c.AddRange(ci.mesh.m_Colors);
                w.AddRange(ci.mesh.boneWeights);
            }
            m_Vertices = v.ToArray();
            uv = u.ToArray();
            m_Colors = c.ToArray();
            boneWeights = w.ToArray();
            m_Triangles = t.ToArray();
            subMeshCount = mergeSubMeshes ? 1 : combine.Length;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Renderer : Component
    {
        private Material m_Material;
        private bool m_Instanced;
        private MaterialPropertyBlock m_Block;

        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";
        public bool receiveShadows { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get { return m_Material; }
            set
            {
                m_Material = value;
                m_Instanced = false;
            }
        }

        /// <summary>As in Unity, reading it makes the renderer's own copy of the shared material once (a blank one when art gave none).</summary>
        public Material material
        {
            get
            {
                if (!m_Instanced)
                {
                    m_Material = m_Material != null ? new Material(m_Material) { name = m_Material.name + " (Instance)" } : new Material(Shader.Find("Standard"));
                    m_Instanced = true;
                }
                return m_Material;
            }
            set
            {
                m_Material = value;
                m_Instanced = true;
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { m_Block = properties; }
        /// <summary>
        /// dest is left unchanged; Unity fills it with the values the renderer holds.
        /// </summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest) { }
    }

    public class MeshRenderer : Renderer
    {
    }

    public enum SkinQuality
    {
        Auto = 0,
        Bone1 = 1,
        Bone2 = 2,
        Bone4 = 4
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public Mesh sharedMesh { get; set; }
        public SkinQuality quality { get; set; }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[0];

        internal override Object CloneAsset()
        {
            LineRenderer l = (LineRenderer)base.CloneAsset();
            l.m_Positions = (Vector3[])m_Positions.Clone();
            return l;
        }

        public int positionCount
        {
            get { return m_Positions.Length; }
            set { Array.Resize(ref m_Positions, value); }
        }

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
    }

    /// <summary>The stand-in's camera maps screen to world one to one (a screen pixel is a world unit).</summary>
    public class Camera : Behaviour
    {
        internal static Camera s_Main;

        /// <summary>The first camera tagged MainCamera; made when the scene has none, as the boot scene would hold one.</summary>
        public static Camera main
        {
            get
            {
                if (s_Main && s_Main.enabled && s_Main.gameObject.activeInHierarchy && s_Main.gameObject.CompareTag("MainCamera")) return s_Main;
                foreach (GameObject go in Engine.SceneObjects)
                {
                    if (go && go.activeInHierarchy && go.CompareTag("MainCamera"))
                    {
                        Camera c = go.GetComponent<Camera>();
                        if (c != null && c.enabled) return s_Main = c;
                    }
                }
                // Unity gives null when no such camera exists; this stub makes one instead.
                GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
                return s_Main = cam.AddComponent<Camera>();
            }
        }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }

        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
        public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
        /// <summary>The viewport is the orthographic view around the camera: orthographicSize high, the screen's aspect wide.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = orthographicSize * 2f, w = h * Screen.width / Screen.height;
            Vector3 c = transform.position;
            return new Vector3(c.x + (position.x - 0.5f) * w, c.y + (position.y - 0.5f) * h, position.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            float h = orthographicSize * 2f, w = h * Screen.width / Screen.height;
            Vector3 c = transform.position;
            return new Vector3((position.x - c.x) / w + 0.5f, (position.y - c.y) / h + 0.5f, position.z);
        }
        /// <summary>
        /// The ray always runs along +z from far out, whatever the camera's placement or
        /// projection, unlike Unity.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position) { return new Ray(new Vector3(position.x, position.y, -100000f), Vector3.forward); }
        public void RenderWithShader(Shader shader, string replacementTag) { }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Canvas : Behaviour
    {
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
    }

    /// <summary>Immediate drawing: nothing is drawn.</summary>
    public static class GL
    {
        public const int LINES = 1;
        public const int QUADS = 7;

        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix() { }
    }

    public static class Graphics
    {
        /// <summary>Copies the pixels where both are Texture2D of the same size.</summary>
        public static void CopyTexture(Texture src, Texture dst)
        {
            if (src is Texture2D s && dst is Texture2D d && s.width == d.width && s.height == d.height) d.SetPixels(s.GetPixels());
        }

        /// <summary>Copies the top level of one texture to another of the same size; the stand-in holds no other level.</summary>
        public static void CopyTexture(Texture src, int srcElement, int srcMip, Texture dst, int dstElement, int dstMip)
        {
            CopyTexture(src, dst);
        }
    }
}
