/*
 * On wake, switches the sprite's material to an outline shader and pushes the width and color
 * fields into that shader's properties.
 */
using UnityEngine;

namespace Commons.UIEffect {
    public class SpriteOutline : MonoBehaviour {
        public float outlineWidth = 0.05f;
        public Color outlineColor = Color.white;

        private Material _material;

        private void Awake() {
            // 获取 SpriteRenderer 组件和 material
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            // Reading .material gives this renderer its own material instance, so changing its
            // shader leaves other renderers alone.
            _material = spriteRenderer.material;
            Shader shader = Shader.Find("Sprites/Shader/Outline");
            _material.shader = shader;
            Refresh();
        }

        private void Refresh() {
            if (_material == null) return;
            _material.SetFloat("_OutLineSpread", outlineWidth);
            _material.SetColor("_OutLineColor", outlineColor);
        }
    }
}
