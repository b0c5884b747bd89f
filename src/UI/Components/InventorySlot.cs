/*
 * Inventory cell that tints its Image to mark selection and keeps the one selected slot in a
 * static property, which ClearSelectedSlot uses to unhighlight it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Components
{
    public class InventorySlot : MonoBehaviour
    {
        private Image _slotImage;

        private static readonly Color COLOR_HIGHLIGHT = new Color(1, 1, 1, 0.2f);
        private static readonly Color COLOR_NORMAL = new Color(0, 0, 0, 0.2f);

        public static InventorySlot CurrentSelectedSlot { get; private set; }

        private void Awake()
        {
            // Requires an Image on the same object; SetHighlight and IsHighlightSlot read it.
            _slotImage = GetComponent<Image>();
        }

        public static void ClearSelectedSlot()
        {
            CurrentSelectedSlot?.SetHighlight(false);
        }

        public void SetHighlight(bool isHighlight)
        {
            _slotImage.color = isHighlight ? COLOR_HIGHLIGHT : COLOR_NORMAL;
            // Passing false clears the static selection even when it points at another slot.
            CurrentSelectedSlot = isHighlight ? this : null;
        }

        public bool IsHighlightSlot => _slotImage.color == COLOR_HIGHLIGHT;
    }
}
