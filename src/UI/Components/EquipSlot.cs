/*
 * Slot that holds one equipment item under its content canvas group: ShowEquip moves the equipment
 * into content in the in-character state and turns the group on, HideEquip turns it off, and a
 * separate group's alpha marks highlight.
 */
using Characters.Common;
using Core.ToolKits;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Components
{
    public class EquipSlot : MonoBehaviour
    {
        /// <summary>
        /// Empty means content has no child transforms, whether or not the group is shown.
        /// </summary>
        public bool IsEmpty => content.transform.childCount == 0;

        [SerializeField] private CanvasGroup highlightCanvasGroup;
        public CanvasGroup content;

        private Equipment _currentEquipment;

        public void ShowEquip(Equipment equipment)
        {
            _currentEquipment = equipment;
            _currentEquipment.SetState(EquipmentState.InCharacter, content.transform);
            content.SetCanvasActive(true);
        }

        public void HideEquip()
        {
            content.SetCanvasActive(false);
        }

        public void SetHighlight(bool isHighlight)
        {
            highlightCanvasGroup.alpha = isHighlight ? 1 : 0;
        }
    }
}
