// Stand-in for UnityEngine.UI Graphic, MaskableGraphic, Image, RawImage, Shadow, VertexHelper and UIVertex (Unity UI
// package). A graphic keeps colour, material and raycastTarget; its mesh (a quad over its rect, then OnPopulateMesh
// overrides) is rebuilt when marked dirty, once a frame. Shadow draws nothing.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color color;
        public Vector4 uv0;
    }

    public class VertexHelper
    {
        internal readonly List<UIVertex> verts = new();

        public void Clear() => verts.Clear();
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = verts[i];
        public void SetUIVertex(UIVertex vertex, int i) => verts[i] = vertex;
        public void AddVert(Vector3 position, Color color, Vector4 uv0) => verts.Add(new UIVertex { position = position, color = color, uv0 = uv0 });
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static readonly List<Graphic> Dirty = new();
        private static Material s_DefaultMaterial;

        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected Material m_Material;
        public bool raycastTarget = true;
        private bool _dirty;

        public virtual Color color
        {
            get => m_Color;
            set
            {
                if (m_Color != value)
                {
                    m_Color = value;
                    SetVerticesDirty();
                }
            }
        }

        public virtual Material material
        {
            get => m_Material != null
                ? m_Material
                : s_DefaultMaterial ??= new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };
            // Only stores the value; Unity's setter also marks the material dirty for a rebuild
            // when it changes.
            set => m_Material = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        public virtual void SetVerticesDirty()
        {
            if (!_dirty)
            {
                _dirty = true;
                Dirty.Add(this);
            }
        }

        protected override void OnEnable() => SetVerticesDirty();

        internal static void RebuildDirty()
        {
            var list = Dirty.ToArray();
            Dirty.Clear();
            foreach (var g in list)
            {
                g._dirty = false;
                if (g != null && g.isActiveAndEnabled)
                {
                    // The vertices filled here are not kept or drawn; Unity puts them in a mesh
                    // and passes it to the CanvasRenderer.
                    g.OnPopulateMesh(new VertexHelper());
                }
            }
        }

        /// <summary>A quad over the rect: vertices bottom-left, top-left, top-right, bottom-right.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) => AddQuad(vh, new Rect(0f, 0f, 1f, 1f));

        protected void AddQuad(VertexHelper vh, Rect uv)
        {
            var r = rectTransform != null ? rectTransform.rect : default;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin, 0f), color, new Vector4(uv.xMin, uv.yMin, 0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax, 0f), color, new Vector4(uv.xMin, uv.yMax, 0f, 0f));
            vh.AddVert(new Vector3(r.xMax, r.yMax, 0f), color, new Vector4(uv.xMax, uv.yMax, 0f, 0f));
            vh.AddVert(new Vector3(r.xMax, r.yMin, 0f), color, new Vector4(uv.xMax, uv.yMin, 0f, 0f));
        }
    }

    /// <summary>
    /// Adds nothing here, so no masking applies; Unity's MaskableGraphic takes part in Mask and
    /// RectMask2D clipping.
    /// </summary>
    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Filled }
        public enum FillMethod { Radial360 }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;
        public Type type;
        public FillMethod fillMethod;

        public Sprite sprite
        {
            get => m_Sprite;
            set
            {
                m_Sprite = value;
                SetVerticesDirty();
            }
        }

        public float fillAmount
        {
            get => m_FillAmount;
            set
            {
                m_FillAmount = Mathf.Clamp01(value);
                SetVerticesDirty();
            }
        }

        /// <summary>An empty fill draws nothing; otherwise the quad (no partial fill geometry here).</summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            base.OnPopulateMesh(vh);
            if (type == Type.Filled && m_FillAmount <= 0f)
            {
                vh.Clear();
            }
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get => m_Texture;
            set
            {
                m_Texture = value;
                SetVerticesDirty();
            }
        }

        public Rect uvRect
        {
            get => m_UVRect;
            set
            {
                m_UVRect = value;
                SetVerticesDirty();
            }
        }

        protected override void OnPopulateMesh(VertexHelper vh) => AddQuad(vh, m_UVRect);
    }

    public class Shadow : UIBehaviour
    {
    }
}
