using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UI.Components
{
    /// <summary>
    /// On/off switch: a click flips it. Like Toggle, setting isOn to a new value raises
    /// onValueChanged.
    /// </summary>
    public class ToggleSwitch : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private bool on = true;

        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(on);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            isOn = !on;
        }
    }
}
