using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Components
{
    /// <summary>
    /// On/off switch: a click flips it. Like Toggle, setting isOn to a new value raises
    /// onValueChanged; the handle moves to its on or off position and the background takes its
    /// colour.
    /// </summary>
    public class ToggleSwitch : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private bool on = true;
        [SerializeField] private RectTransform handle;
        [SerializeField] private Vector2 handleOffPosition;
        [SerializeField] private Vector2 handleOnPosition;
        [SerializeField] private Graphic background;
        [SerializeField] private Color offColor = Color.gray;
        [SerializeField] private Color onColor = Color.green;

        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                UpdateVisual();
                onValueChanged.Invoke(on);
            }
        }

        private void Awake()
        {
            UpdateVisual();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            isOn = !on;
        }

        private void UpdateVisual()
        {
            if (handle != null) handle.anchoredPosition = on ? handleOnPosition : handleOffPosition;
            if (background != null) background.color = on ? onColor : offColor;
        }
    }
}
