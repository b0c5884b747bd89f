/*
 * Gives a UI element a hover highlight: pointer enter scales it up by 10% and swaps its drop
 * shadow for a width-4 outline, and pointer exit restores scale 1, the shadow and a zero-width
 * outline.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Commons.UIEffect {
    public class PosterStroke : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
        public OutlineEx outlineEx;
        public Shadow shadow;

        public void OnPointerEnter(PointerEventData eventData) {
            outlineEx.outlineWidth = 4;
            shadow.enabled = false;
            gameObject.transform.localScale = new Vector2(1.1f, 1.1f);
            // Refresh runs after the width change so OutlineEx can pick up the new width.
            outlineEx.Refresh();
        }

        public void OnPointerExit(PointerEventData eventData) {
            outlineEx.outlineWidth = 0;
            shadow.enabled = true;
            gameObject.transform.localScale = new Vector2(1f, 1f);
            outlineEx.Refresh();
        }

        public void UpdateCanvas() {
            Canvas.ForceUpdateCanvases();
        }
    }
}
