// Stand-in for UnityEngine: renderers, materials, shaders, meshes, sprites, fonts, lights, cameras,
// animation and audio as plain data holders (nothing is drawn or played).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();

        // Every shader name is known: Find makes one the first time it is asked for.
        public static Shader Find(string name)
        {
            // Unity gives null for a name that matches no shader. Here any non-null name yields a
            // shader, and the same name always gives the same cached object.
            if (name == null) return null;
            Shader s;
            if (!byName.TryGetValue(name, out s) || s == null)
            {
                s = new Shader { name = name };
                byName[name] = s;
            }
            return s;
        }

        /// <summary>
        /// Every shader reports queue 2000 in this stub. In Unity the value comes from the shader's
        /// own queue setting.
        /// </summary>
        public int renderQueue { get { return 2000; } }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            props = new Dictionary<string, object>(source.props);
            keywords = new HashSet<string>(source.keywords);
            renderQueue = source.renderQueue;
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        T Get<T>(string key, T fallback)
        {
            object v;
            return props.TryGetValue(key, out v) && v is T t ? t : fallback;
        }

        /// <summary>
        /// In this stub, _Color and _MainTex count as present whatever the shader, and other names
        /// only once they are set. Unity asks the shader for its properties.
        /// </summary>
        public bool HasProperty(string name) { return props.ContainsKey(name) || name == "_Color" || name == "_MainTex"; }
        public Color GetColor(string name) { return Get(name, name == "_Color" ? Color.white : Color.clear); }
        public void SetColor(string name, Color value) { props[name] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public int GetInt(string name) { return (int)Get(name, 0f); }
        public void SetInt(string name, int value) { props[name] = (float)value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public void SetTexture(string name, Texture value) { props[name] = value; }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
    }

    [Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

    // Vertices and the box around them.
    public class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];

        public Vector3[] vertices
        {
            get { return (Vector3[])m_vertices.Clone(); }
            set
            {
                m_vertices = (Vector3[])(value ?? new Vector3[0]).Clone();
                var b = new Bounds(m_vertices.Length > 0 ? m_vertices[0] : Vector3.zero, Vector3.zero);
                foreach (var v in m_vertices) b.Encapsulate(v);
                bounds = b;
            }
        }

        public Bounds bounds { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Renderer : Component
    {
        Material[] m_materials = new Material[0];

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public bool forceRenderingOff { get; set; }

        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set { if (m_materials.Length == 0) m_materials = new Material[1]; else m_materials = (Material[])m_materials.Clone(); m_materials[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_materials.Clone(); }
            set { m_materials = (Material[])(value ?? new Material[0]).Clone(); }
        }

        // As in Unity, reading material(s) gives this renderer its own copies.
        bool owned;

        public Material material
        {
            get { OwnMaterials(); return sharedMaterial; }
            set { sharedMaterial = value; owned = true; }
        }

        void OwnMaterials()
        {
            if (owned) return;
            owned = true;
            for (int i = 0; i < m_materials.Length; i++)
                if (m_materials[i] != null)
                {
                    var m = new Material(m_materials[i]);
                    m.name = m_materials[i].name + " (Instance)";
                    m_materials[i] = m;
                }
        }

        // The world box: the mesh's box moved to the object, or a unit box at its position.
        public virtual Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                Mesh mesh = mf != null ? mf.sharedMesh : (this as SkinnedMeshRenderer)?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                return Physics.WorldBox(transform, mesh.bounds.center, mesh.bounds.size);
            }
        }

        Bounds? m_localBounds;

        // The mesh's own box unless one was set.
        public Bounds localBounds
        {
            get
            {
                if (m_localBounds.HasValue) return m_localBounds.Value;
                var mf = GetComponent<MeshFilter>();
                Mesh mesh = mf != null ? mf.sharedMesh : (this as SkinnedMeshRenderer)?.sharedMesh;
                return mesh != null ? mesh.bounds : new Bounds();
            }
            set { m_localBounds = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
    }

    public enum LineAlignment { View, TransformZ }

    public class LineRenderer : Renderer
    {
        Vector3[] m_positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public int numCapVertices { get; set; }
        public LineAlignment alignment { get; set; }

        public int positionCount
        {
            get { return m_positions.Length; }
            set { Array.Resize(ref m_positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position) { m_positions[index] = position; }
        public Vector3 GetPosition(int index) { return m_positions[index]; }
    }

    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float bounceIntensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
    }

    public sealed class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        /// <summary>
        /// In this stub, current is just main. In Unity, current is the camera now rendering and
        /// can be null outside rendering.
        /// </summary>
        public static Camera current { get { return main; } }

        public float fieldOfView { get; set; } = 60f;
        public float depth { get; set; }

        // A plain pinhole projection onto a screen of Screen.width x Screen.height; z is the distance along the view.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float f = Screen.height * 0.5f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = local.z;
            float d = Mathf.Abs(z) < 1e-6f ? 1e-6f : Mathf.Abs(z);
            return new Vector3(Screen.width * 0.5f + local.x * f / d, Screen.height * 0.5f + local.y * f / d, z);
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// In this stub, depth is ignored and Create allocates nothing. Unity makes a GPU texture
        /// with that depth buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
        public bool Create() { return true; }
    }

    public enum SpriteMeshType { FullRect, Tight }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        /// <summary>
        /// The box is centred on the origin whatever the pivot, while in Unity the pivot shifts the
        /// centre. For example, a 200x100 rect at 100 pixels per unit gives size 2 by 1.
        /// </summary>
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f)); } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero); }

        /// <summary>
        /// extrude and meshType are ignored here, while Unity uses them to build the sprite's mesh.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            // pivot is given normalised; Sprite.pivot is in pixels
            return new Sprite
            {
                texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit, border = border, name = texture != null ? texture.name : ""
            };
        }
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public int fontSize { get; set; } = 16;
        public Material material { get; set; }
        /// <summary>
        /// Every character counts as present in this stub. Unity checks the font's own characters.
        /// </summary>
        public bool HasCharacter(char c) { return true; }
    }

    // ---- animation ----

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    // Evaluates by straight lines between keys (no tangents).
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time)); }

        public int length { get { return keys.Length; } }
        public Keyframe this[int index] { get { return keys[index]; } }

        /// <summary>
        /// Keys (0,0) and (2,4) give 2 at time 1 whatever their tangents. Unity shapes the curve
        /// with the tangents.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                {
                    var a = keys[i - 1]; var b = keys[i];
                    float span = b.time - a.time;
                    return span <= 0f ? b.value : Mathf.Lerp(a.value, b.value, (time - a.time) / span);
                }
            return keys[keys.Length - 1].value;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) { return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd)); }
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) { return Linear(timeStart, value, timeEnd, value); }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            var ck = colorKeys; var ak = alphaKeys;
            if (ck.Length > 0)
            {
                c = ck[ck.Length - 1].color;
                if (time <= ck[0].time) c = ck[0].color;
                else
                    for (int i = 1; i < ck.Length; i++)
                        if (time <= ck[i].time) { c = Color.Lerp(ck[i - 1].color, ck[i].color, (time - ck[i - 1].time) / Mathf.Max(1e-6f, ck[i].time - ck[i - 1].time)); break; }
            }
            float a = 1f;
            if (ak.Length > 0)
            {
                a = ak[ak.Length - 1].alpha;
                if (time <= ak[0].time) a = ak[0].alpha;
                else
                    for (int i = 1; i < ak.Length; i++)
                        if (time <= ak[i].time) { a = Mathf.Lerp(ak[i - 1].alpha, ak[i].alpha, (time - ak[i - 1].time) / Mathf.Max(1e-6f, ak[i].time - ak[i - 1].time)); break; }
            }
            c.a = a;
            return c;
        }
    }

    public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public AnimatorCullingMode cullingMode { get; set; }

        object Get(string name) { object v; parameters.TryGetValue(name, out v); return v; }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public bool GetBool(string name) { return Get(name) is bool b && b; }
        public float GetFloat(string name) { return Get(name) is float f ? f : 0f; }
        public void SetTrigger(string name) { parameters[name] = true; }
        /// <summary>
        /// Play and Update change nothing in this stub, while Unity switches or advances the state.
        /// A trigger stays true here because nothing consumes it.
        /// </summary>
        public void Play(string stateName) { }
        public void Play(string stateName, int layer, float normalizedTime) { }
        public void Update(float deltaTime) { }
    }

    public sealed class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
    }

    public static class ImageConversion
    {
        public static bool LoadImage(Texture2D tex, byte[] data) { return tex.LoadImage(data); }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum GraphicsDeviceType { OpenGL2 = 0, Direct3D9 = 1, Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
}
