using UnityEngine;
using UnityEngine.UI;

namespace Commons.UIEffect
{
    /// <summary>
    /// Outline for a UI graphic: width (in pixels, 0 hides it) and colour go to its own copy of an
    /// outline material. Refresh must be called after changing them.
    /// </summary>
    [RequireComponent(typeof(Graphic))]
    public class OutlineEx : MonoBehaviour
    {
        public Color outlineColor = Color.white;
        [Range(0, 10f)] public float outlineWidth = 0f;

        private Graphic _graphic;
        private Material _material;

        private void Awake()
        {
            _graphic = GetComponent<Graphic>();
            _material = new Material(Shader.Find("UI/Shader/OutlineEx"));
            _graphic.material = _material;
            Refresh();
        }

        public void Refresh()
        {
            // Guards calls made before Awake has set the material.
            if (_material == null) return;
            _material.SetFloat("_OutlineWidth", outlineWidth);
            _material.SetColor("_OutlineColor", outlineColor);
            _graphic.SetVerticesDirty();
        }
    }
}
