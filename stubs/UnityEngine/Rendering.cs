// Stand-in for UnityEngine.Renderer, SpriteRenderer, MeshRenderer, Sprite, Texture, Texture2D, Material and Shader
// (Unity engine rendering objects). Nothing is drawn: they keep the values the game sets and compute bounds.
// Blank placeholder art (parameterless Sprite / Texture2D) is 100 x 100 pixels at 100 pixels per unit.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// These objects only keep what the game assigns; Renderer.bounds moves the eight corners of
    /// localBounds through the Transform and encloses them, and SpriteRenderer takes localBounds
    /// from its sprite's pivot-relative bounds.
    /// </summary>
    public class Texture : Object
    {
        [SerializeField] private int m_Width = 100;
        [SerializeField] private int m_Height = 100;

        public virtual int width
        {
            get => m_Width;
            set => m_Width = value;
        }

        public virtual int height
        {
            get => m_Height;
            set => m_Height = value;
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        [SerializeField] private Texture2D m_Texture;
        [SerializeField] private Rect m_Rect = new(0f, 0f, 100f, 100f);
        [SerializeField] private Vector2 m_Pivot = new(50f, 50f);
        [SerializeField] private float m_PixelsPerUnit = 100f;
        [SerializeField] private Vector2[] m_Vertices;
        internal readonly Dictionary<VertexAttribute, Array> Channels = new();

        /// <summary>pivot is normalized (0..1) over the rect, as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new()
        {
            m_Texture = texture, m_Rect = rect, m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
            m_PixelsPerUnit = pixelsPerUnit
        };

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        public float pixelsPerUnit => m_PixelsPerUnit;

        /// <summary>Local bounds in world units, relative to the pivot.</summary>
        public Bounds bounds =>
            new(new Vector3((m_Rect.width / 2f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height / 2f - m_Pivot.y) / m_PixelsPerUnit, 0f),
                new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f));

        /// <summary>Full-rect mesh: bottom-left, top-left, top-right, bottom-right (unless set through SetVertexAttribute).</summary>
        public Vector2[] vertices
        {
            get
            {
                if (m_Vertices != null)
                {
                    return (Vector2[])m_Vertices.Clone();
                }
                var b = bounds;
                return new Vector2[] { b.min, new(b.min.x, b.max.y), b.max, new(b.max.x, b.min.y) };
            }
            internal set => m_Vertices = value;
        }

        /// <summary>Texture coordinates of the full-rect mesh corners, in the order of vertices.</summary>
        public Vector2[] uv
        {
            get
            {
                float w = m_Texture != null ? m_Texture.width : m_Rect.width, h = m_Texture != null ? m_Texture.height : m_Rect.height;
                float x0 = m_Texture != null ? m_Rect.x / w : 0f, y0 = m_Texture != null ? m_Rect.y / h : 0f;
                float x1 = x0 + m_Rect.width / w, y1 = y0 + m_Rect.height / h;
                return new Vector2[] { new(x0, y0), new(x0, y1), new(x1, y1), new(x1, y0) };
            }
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Shaders = new();
        private static readonly Dictionary<string, int> Ids = new();

        internal Shader()
        {
        }

        /// <summary>The shader of that name (one instance per name).</summary>
        public static Shader Find(string name)
        {
            // Any name yields a shader, made on first request, while Unity's Shader.Find returns
            // null when no shader of that name exists.
            if (!Shaders.TryGetValue(name, out var s))
            {
                Shaders[name] = s = new Shader { name = name };
            }
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out var id))
            {
                Ids[name] = id = Ids.Count + 1;
            }
            return id;
        }
    }

    public class Material : Object
    {
        [SerializeField] private Shader m_Shader;
        private Dictionary<int, object> _props = new();

        internal Material()
        {
        }

        public Material(Shader shader)
        {
            m_Shader = shader;
        }

        /// <summary>A copy with the same shader and property values.</summary>
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            _props = new Dictionary<int, object>(source._props);
            name = source.name;
        }

        public Shader shader
        {
            get => m_Shader;
            set => m_Shader = value;
        }

        public void SetColor(string name, Color value) => _props[Shader.PropertyToID(name)] = value;
        public void SetFloat(string name, float value) => _props[Shader.PropertyToID(name)] = value;

        // Unity keeps integers of this API as floats.
        public void SetInt(int nameID, int value) => _props[nameID] = (float)value;
        public void SetTexture(string name, Texture value) => _props[Shader.PropertyToID(name)] = value;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        public int realtimeLightmapIndex = -1;
        public Vector4 realtimeLightmapScaleOffset = new(1f, 1f, 0f, 0f);
        [SerializeField] private Material m_Material;
        [SerializeField] private Bounds m_LocalBounds;
        private bool _ownsMaterial;

        /// <summary>This renderer's own material: the first read copies the shared one (Unity's instancing).</summary>
        public Material material
        {
            get
            {
                if (!_ownsMaterial)
                {
                    m_Material = m_Material != null
                        ? new Material(m_Material) { name = m_Material.name + " (Instance)" }
                        : new Material(Shader.Find("Sprites/Default")) { name = "Default (Instance)" };
                    _ownsMaterial = true;
                }
                return m_Material;
            }
        }

        public virtual Bounds localBounds
        {
            get => m_LocalBounds;
            set => m_LocalBounds = value;
        }

        /// <summary>World axis-aligned box around the local bounds under the Transform.</summary>
        public Bounds bounds
        {
            get
            {
                var lb = localBounds;
                var t = transform;
                Bounds world = default;
                for (var i = 0; i < 8; i++)
                {
                    var e = lb.extents;
                    var corner = lb.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    var p = t.position + t.rotation * Vector3.Scale(t.lossyScale, corner);
                    if (i == 0)
                    {
                        world = new Bounds(p, Vector3.zero);
                    }
                    else
                    {
                        world.Encapsulate(p);
                    }
                }
                return world;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;

        public override Bounds localBounds => sprite != null ? sprite.bounds : new Bounds(Vector3.zero, Vector3.zero);
    }

    /// <summary>
    /// Its bounds come only from a localBounds assigned to it (a zero box at the origin by
    /// default), not from a mesh as in Unity.
    /// </summary>
    public class MeshRenderer : Renderer
    {
    }
}
