/*
 * Shows a buff card's name and description in a popup: PopupShow opens the base popup, then fills
 * both text fields.
 */
using Core.ToolKits;
using TMPro;
using UnityEngine;

namespace UI.Menu
{
    public class BuffCardDetailPopup : Core.UI.DynamicUI
    {
        [SerializeField] private TextMeshProUGUI effectName;
        [SerializeField] private TextMeshProUGUI effectDescription;

        private void Start()
        {
            // Switches the root canvas off at start when isShowing is already set.
            if (isShowing) root.SetCanvasActive(false);
        }

        public void PopupShow(string eName, string eDescription)
        {
            PopupShow();
            effectName.text = eName;
            effectDescription.text = eDescription;
        }
    }
}
