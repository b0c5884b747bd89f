/*
 * Detail popup for inventory equipment, driven by global events: selecting an item in the
 * inventory shows its icon, name and descriptions, while deselecting it or starting a drag hides
 * it. The equip button is shown only while the character detail popup is open; pressing it tries
 * to give the shown equipment to that character and, on success, broadcasts the change and closes.
 * Hiding also clears the selected inventory slot and the held equipment.
 */
using Characters.Common;
using Commons.Tools;
using Core.ToolKits;
using Core.UI;
using TMPro;
using UI.Components;
using UI.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Menu
{
    public class EquipDetailPopup : DynamicUI
    {
        [SerializeField] private Image equipIcon;
        [SerializeField] private TextMeshProUGUI equipName;
        [SerializeField] private TextMeshProUGUI statsDescription;
        [SerializeField] private TextMeshProUGUI equipDescription;
        [SerializeField] private Button equipButton;

        private Equipment _referencedEquipment;

        private void Start()
        {
            if (isShowing)
                root.SetCanvasActive(false);

            HideEquipButton();

            equipButton.onClick.AddListener(OnEquipButtonClicked);
            GlobalEvents.OnEquipBeginDrag += OnEquipBeginDrag;
            GlobalEvents.OnEquipClick += OnEquipClick;
            GlobalEvents.OnCharDetailPopupShowChanged += OnCharDetailPopupShowChanged;
        }

        /// <summary>
        /// The handlers sit on static events, so they are removed here before the object goes away.
        /// </summary>
        private void OnDestroy()
        {
            GlobalEvents.OnEquipBeginDrag -= OnEquipBeginDrag;
            GlobalEvents.OnEquipClick -= OnEquipClick;
            GlobalEvents.OnCharDetailPopupShowChanged -= OnCharDetailPopupShowChanged;
        }

        private void OnEquipBeginDrag(Equipment equipment)
        {
            PopupHide();
        }

        private void OnEquipClick(Equipment equipment, bool isSelect)
        {
            // Clicks on equipment outside the inventory neither show nor hide the popup.
            if (equipment.state != EquipmentState.InInventory) return;
            if (isSelect)
            {
                PopupShow(equipment);
            }
            else
            {
                PopupHide();
            }
        }

        private void OnCharDetailPopupShowChanged(bool isShow)
        {
            if (isShow)
                ShowEquipButton();
            else
                HideEquipButton();
        }

        private void OnEquipButtonClicked()
        {
            // Targets the character CharDetailPopup is showing; when AddEquip fails, the popup
            // stays open.
            bool success = CharDetailPopup.ShowingCharacter.equipManager.AddEquip(_referencedEquipment);
            if (success)
            {
                // InventoryPopup listens for this and removes the equipment from its grid.
                GlobalEvents.NotifyOnEquipAddedToCharacter(_referencedEquipment);

                // 關閉 popup
                PopupHide();
            }
        }

        public void PopupShow(Equipment equipment)
        {
            base.PopupShow();
            _referencedEquipment = equipment;
            equipIcon.sprite = equipment.data.sprite;
            // Sizes the icon to the sprite's own pixel rect so it is not stretched.
            equipIcon.GetComponent<RectTransform>().sizeDelta = equipment.data.sprite.rect.size;
            equipName.text = equipment.data.equipName;
            statsDescription.text = equipment.data.GetStatsDesc();
            equipDescription.text = equipment.data.equipDesc;
        }

        public override void PopupHide(float duration = 0)
        {
            base.PopupHide(duration);
            InventorySlot.ClearSelectedSlot();
            _referencedEquipment = null;
        }

        private void ShowEquipButton()
        {
            equipButton.transform.localScale = Vector3.one;
        }

        private void HideEquipButton()
        {
            // Hidden by zero scale rather than deactivation, so the object stays active.
            equipButton.transform.localScale = Vector3.zero;
        }
    }
}
