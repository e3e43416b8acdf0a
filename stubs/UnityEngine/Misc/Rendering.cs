// Stand-in for the Unity engine: renderers, materials, textures, sprites, meshes, the skybox setting,
// Gizmos and QualitySettings, all as plain state. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A set of shader property values. "_Color" exists on every material (white).</summary>
    public partial class Material : Object
    {
        [NonSerialized]
        private Dictionary<string, Color> m_Colors;

        [NonSerialized]
        private Dictionary<string, float> m_Floats;

        /// <summary>Stand-in constructor (blank placeholder material).</summary>
        public Material()
        {
        }

        /// <summary>A copy of the source's name and values.</summary>
        public Material(Material source)
        {
            name = source.name;
            m_Colors = new Dictionary<string, Color>(source.Colors);
            m_Floats = new Dictionary<string, float>(source.Floats);
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
        }

        private Dictionary<string, Color> Colors => m_Colors ??= new Dictionary<string, Color> { ["_Color"] = Color.white };

        private Dictionary<string, float> Floats => m_Floats ??= new Dictionary<string, float>();

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Vector2 mainTextureScale { get; set; } = Vector2.one;

        public Vector2 mainTextureOffset { get; set; }

        public bool HasProperty(string name) => Colors.ContainsKey(name) || Floats.ContainsKey(name);

        public Color GetColor(string name) => Colors.TryGetValue(name, out Color value) ? value : default;

        public void SetColor(string name, Color value) => Colors[name] = value;

        public float GetFloat(string name) => Floats.TryGetValue(name, out float value) ? value : 0f;

        public void SetFloat(string name, float value) => Floats[name] = value;
    }

    /// <summary>Base of images.</summary>
    public partial class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }
    }

    public partial class Texture2D : Texture
    {
    }

    /// <summary>A texture a camera renders into.</summary>
    public partial class RenderTexture : Texture
    {
        /// <summary>Frees the image memory (nothing to free here); the size may then change.</summary>
        public void Release()
        {
        }
    }

    /// <summary>A 2D image for the UI (placeholder: no pixels).</summary>
    public partial class Sprite : Object
    {
    }

    /// <summary>Triangles over vertices.</summary>
    public partial class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];

        public int[] triangles { get; set; } = new int[0];
    }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh;

        public Mesh mesh
        {
            get => sharedMesh;
            set => sharedMesh = value;
        }
    }

    /// <summary>
    /// Draws its object with materials. As in the engine, reading <see cref="material"/> or
    /// <see cref="materials"/> replaces shared materials by copies owned by this renderer.
    /// </summary>
    public partial class Renderer : Component
    {
        [SerializeField]
        private Material[] m_Materials = new Material[0];

        [NonSerialized]
        private bool[] m_Owned;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set => sharedMaterials = new[] { value };
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set
            {
                m_Materials = (Material[])value.Clone();
                m_Owned = null;
            }
        }

        public Material material
        {
            get => m_Materials.Length > 0 ? Own(0) : null;
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++)
                {
                    Own(i);
                }
                return (Material[])m_Materials.Clone();
            }
        }

        /// <summary>Copies material i for this renderer the first time it is asked.</summary>
        private Material Own(int i)
        {
            if (m_Owned == null || m_Owned.Length != m_Materials.Length)
            {
                m_Owned = new bool[m_Materials.Length];
            }
            if (!m_Owned[i] && m_Materials[i] != null)
            {
                m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
            }
            m_Owned[i] = true;
            return m_Materials[i];
        }
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public partial class ParticleSystemRenderer : Renderer
    {
    }

    /// <summary>Scene-wide render settings.</summary>
    public static partial class RenderSettings
    {
        public static Material skybox = new Material { name = "Default-Skybox" };
    }

    /// <summary>Editor drawing aids: state only, nothing is drawn.</summary>
    public static partial class Gizmos
    {
        public static Color color = Color.white;

        public static Matrix4x4 matrix = Matrix4x4.identity;

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }
    }

    public static partial class QualitySettings
    {
        /// <summary>Vertical blanks between frames (0 = vSync off).</summary>
        public static int vSyncCount = 1;
    }
}
