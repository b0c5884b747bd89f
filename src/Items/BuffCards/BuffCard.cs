/*
 * Shows one buff card in the UI: its sprite, an owned-count label and a glow that marks selection.
 * A static CurrentSelected holds at most one selected card across all instances. OnClick toggles
 * that selection and shows or hides the shared detail popup on GameManager with the card's name
 * and description. Initialize has to run before OnClick, because OnClick reads data.
 */
using Manager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Items.BuffCards
{
    public class BuffCard : MonoBehaviour
    {
        [HideInInspector]
        public BuffCardSO data;
        [SerializeField]
        private TextMeshProUGUI effectCardCount;
        [SerializeField]
        private Image image;
        [SerializeField]
        private CanvasGroup glow;
        
        public static BuffCard CurrentSelected { get; private set; }
        
        public void Initialize(BuffCardSO buffCardSO)
        {
            data = buffCardSO;
            image.sprite = buffCardSO.sprite;
        }

        public static void ClearSelected()
        {
            CurrentSelected?.SetSelected(false);
        }

        public void OnClick()
        {
            if (CurrentSelected == this)
            {
                SetSelected(false);
                GameManager.Instance.buffCardDetailPopup.PopupHide(0f);
            }
            else
            {
                CurrentSelected?.SetSelected(false);
                
                SetSelected(true);
                GameManager.Instance.buffCardDetailPopup.PopupShow(data.buffCardName, data.buffCardDesc);
            }
        }
        
        public void SetSelected(bool selected)
        {
            glow.alpha = selected ? 1 : 0;
            // Passing false clears CurrentSelected whichever card held it, so OnClick deselects
            // the previous card before selecting this one.
            CurrentSelected = selected ? this : null;
        }

        public void SetCount(int count)
        {
            effectCardCount.text = $"拥有{count.ToString()}张";
        }
    }
}
