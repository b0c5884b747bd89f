/*
 * UI item for one piece of equipment. Initialize copies its data, icon and native sprite size, and
 * SetState moves it under a new parent and records where it is. Clicks on it toggle the selection
 * of the inventory slot that holds it. Awake must run before Initialize, which uses the cached
 * image and rect, and data must be set before Start, which clones the projectile effects from it.
 */
using Commons.Tools;
using Items.Equipments;
using Items.SkillEffects;
using UI.Components;
using DG.Tweening;
using UI.Popups;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Characters.Common
{
    public class Equipment : MonoBehaviour, IPointerClickHandler
    {
        public string equipId { get; private set; }
        private Image _iconImage;
        private RectTransform _rectTransform;
        public ProjectileEffect[] effectsClone;
        public EquipmentData data;
        public EquipmentState state;

        public void Initialize(EquipmentData equipmentData)
        {
            data = equipmentData;
            equipId = equipmentData.equipId;
            _iconImage.sprite = data.sprite;
            gameObject.name = data.sprite.name;
            _rectTransform.sizeDelta = data.sprite.rect.size;
        }

        public void SetState(EquipmentState equipmentState, Transform parent = null)
        {
            if (parent != null)
            {
                // The parent is kept when none is given. With worldPositionStays false, the item
                // then snaps to the parent's origin at unit scale.
                transform.SetParent(parent, false);
            }

            transform.localPosition = Vector3.zero;
            transform.localScale = Vector3.one;
            state = equipmentState;
        }

        private void Awake()
        {
            _iconImage = GetComponent<Image>();
            _rectTransform = GetComponent<RectTransform>();
        }

        private void Start()
        {
            effectsClone = data.GetEffectsClone();
        }

        public Image GetCurrentSlotImage()
        {
            // Only an item in the inventory reports a slot image, taken from its parent; any other
            // state gives null.
            return state switch
            {
                EquipmentState.InInventory => transform.parent.GetComponent<Image>(),
                _ => null
            };
        }

        /// <summary>
        /// A click on an item in an inventory slot selects it and lights the slot; a click on the
        /// lit one deselects it.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // Selection is read before ClearSelectedSlot changes the current slot, so clicking the
            // selected item yields false and deselects it.
            var isSelect = !IsHighlightSlot(out var slot);
            // An item not under an inventory slot ignores clicks.
            if (slot == null) return;
            InventorySlot.ClearSelectedSlot();
            slot.SetHighlight(isSelect);
            GlobalEvents.NotifyOnEquipClick(this, isSelect);
        }

        public bool IsHighlightSlot(out InventorySlot inventorySlot)
        {
            inventorySlot = transform.parent.GetComponent<InventorySlot>();
            if (inventorySlot == null) return false;
            // True only when this item's parent slot is the one currently selected.
            return InventorySlot.CurrentSelectedSlot == inventorySlot;
        }
    }
}
