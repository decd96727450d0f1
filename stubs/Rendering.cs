// Stand-in for the Unity engine: renderers, materials, shaders, lights, trails, sprites and gizmos; they hold the values set.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}

namespace UnityEngine
{
    public enum LightType
    {
        /// <summary>
        /// Point is 0 here, while Unity's LightType.Point is 2, so casting a LightType to or from
        /// int gives other numbers than in Unity.
        /// </summary>
        Point
    }

    [System.Flags]
    public enum MaterialGlobalIlluminationFlags
    {
        RealtimeEmissive = 1,
        EmissiveIsBlack = 4
    }

    public class Shader : Object
    {
        // Every name is a shader here.
        public static Shader Find(string name)
        {
            // Unity's Shader.Find returns null for a name it cannot find; this stub never returns
            // null and builds a new shader for any name.
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }

        // The same name always gives the same id, in every run (FNV-1a hash of the name).
        public static int PropertyToID(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return (int)hash;
            }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Material()
        {
            name = string.Empty;
        }

        public Material(Shader shader)
            : this()
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }

        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;

        // True for the colour properties of the lit shaders and for any property set on this material.
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        public bool HasProperty(int nameID)
        {
            // The material's shader is never consulted, unlike Unity, where the answer depends on
            // the properties the assigned shader declares.
            return colors.ContainsKey(nameID)
                || nameID == Shader.PropertyToID("_Color")
                || nameID == Shader.PropertyToID("_BaseColor")
                || nameID == Shader.PropertyToID("_EmissionColor");
        }

        public Color GetColor(int nameID)
        {
            if (colors.TryGetValue(nameID, out Color value))
            {
                return value;
            }
            if (nameID == Shader.PropertyToID("_Color") || nameID == Shader.PropertyToID("_BaseColor"))
            {
                return Color.white;
            }
            return nameID == Shader.PropertyToID("_EmissionColor") ? Color.black : Color.clear;
        }

        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);

        public void SetColor(int nameID, Color value)
        {
            colors[nameID] = value;
        }

        public void EnableKeyword(string keyword)
        {
            // The keyword is only recorded: nothing here reads it back or changes any colour
            // because of it, whereas Unity picks shader variants from enabled keywords.
            keywords.Add(keyword);
        }
    }

    // Per-renderer colour overrides.
    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();

        public bool isEmpty => colors.Count == 0;

        public void Clear()
        {
            colors.Clear();
        }

        public void SetColor(int nameID, Color value)
        {
            colors[nameID] = value;
        }

        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

        public Color GetColor(int nameID)
        {
            return colors.TryGetValue(nameID, out Color value) ? value : Color.clear;
        }
    }

    public class Renderer : Component
    {
        // A copy of the last block set; replaced, never changed in place, so clones may share it.
        private Dictionary<int, Color> propertyBlockColors = new Dictionary<int, Color>();

        public Material sharedMaterial { get; set; }

        public bool receiveShadows { get; set; } = true;

        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        // Copies the block's values onto the renderer; null removes them.
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            propertyBlockColors = properties != null
                ? new Dictionary<int, Color>(properties.colors)
                : new Dictionary<int, Color>();
        }

        // Fills dest with the renderer's values.
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            foreach (KeyValuePair<int, Color> pair in propertyBlockColors)
            {
                dest.colors[pair.Key] = pair.Value;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float minVertexDistance { get; set; } = 0.1f;
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public class Sprite : Object
    {
    }

    // Editor drawing; nothing is drawn here.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }
}
