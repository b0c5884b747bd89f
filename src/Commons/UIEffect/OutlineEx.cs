using UnityEngine;
using UnityEngine.UI;

namespace Commons.UIEffect
{
    /// <summary>
    /// Outline for a UI graphic: the width (in pixels, 0 hides it) goes to its own copy of an
    /// outline material. Refresh must be called after changing it.
    /// </summary>
    [RequireComponent(typeof(Graphic))]
    public class OutlineEx : MonoBehaviour
    {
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
            _material.SetFloat("_OutlineWidth", outlineWidth);
            _graphic.SetVerticesDirty();
        }
    }
}
