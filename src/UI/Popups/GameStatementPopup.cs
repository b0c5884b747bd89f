/*
 * Shows a statement popup: cancel quits the application, while confirm stores the StatementShowed
 * flag in PlayerPrefs, raises OnConfirmButtonClick and hides the popup. Once hiding completes, the
 * popup's GameObject is destroyed.
 */
using System;
using Core.ToolKits;
using UI.Components;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popups
{
    public class GameStatementPopup : Core.UI.DynamicUI
    {
        [SerializeField] private Button cancelButton;
        [SerializeField] private Button confirmButton;

        public event Action OnConfirmButtonClick;
        
        private void Start()
        {
            if (isShowing) root.SetCanvasActive(true);
            OnHideComplete += () => { Destroy(gameObject); };
            
            cancelButton.onClick.AddListener(Application.Quit);
            confirmButton.onClick.AddListener(() =>
            {
                PlayerPrefs.SetInt("StatementShowed", 1);

                OnConfirmButtonClick?.Invoke();
                PopupHide();
            });
        }
    }
}
