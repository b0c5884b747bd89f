// Stand-in for UnityEngine.UI Selectable, Button, Toggle, ToggleGroup, Slider and ScrollRect (Unity UI package).
// Interactable = its own flag and every enabled parent CanvasGroup's (up to one with ignoreParentGroups).
// No visual transitions are drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public enum Transition { None, ColorTint }

        public bool interactable = true;
        public Transition transition = Transition.ColorTint;
        public Graphic targetGraphic;

        public virtual bool IsInteractable() => interactable && CanvasGroup.AllAbove(transform, g => g.interactable);

        // Unity uses these for the pressed look; here they only take the press, as the real ones do.
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    /// <summary>
    /// Handles only the pointer click; Unity's Button also implements ISubmitHandler, so a submit
    /// event clicks it there but not here.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// As with Button, there is no ISubmitHandler, so a submit event does not flip this toggle as
    /// it does in Unity.
    /// </summary>
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleGroup m_Group;
        public ToggleEvent onValueChanged = new();

        public bool isOn
        {
            get => m_IsOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        protected override void OnEnable()
        {
            if (m_Group != null && IsActive())
            {
                m_Group.RegisterToggle(this);
                if (m_IsOn)
                {
                    m_Group.NotifyToggleOn(this);
                }
            }
        }

        protected override void OnDisable()
        {
            if (m_Group != null)
            {
                m_Group.UnregisterToggle(this);
            }
        }

        // In an active group, turning on turns the others off; the last one on stays on (no switching off).
        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive() && (m_IsOn || !m_Group.AnyTogglesOn()))
            {
                m_IsOn = true;
                m_Group.NotifyToggleOn(this, sendCallback);
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                isOn = !isOn;
            }
        }
    }

    /// <summary>
    /// There is no allowSwitchOff, so the group acts like Unity's default of false and does not let
    /// the last toggle on be switched off.
    /// </summary>
    public class ToggleGroup : UIBehaviour
    {
        private List<Toggle> _toggles;

        private List<Toggle> Toggles => _toggles ??= new();

        internal void RegisterToggle(Toggle toggle)
        {
            if (!Toggles.Contains(toggle))
            {
                Toggles.Add(toggle);
            }
        }

        internal void UnregisterToggle(Toggle toggle) => Toggles.Remove(toggle);

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var t in Toggles.ToArray())
            {
                if (t != toggle)
                {
                    if (sendCallback)
                    {
                        t.isOn = false;
                    }
                    else
                    {
                        t.SetIsOnWithoutNotify(false);
                    }
                }
            }
        }

        public bool AnyTogglesOn() => Toggles.Exists(t => t.isOn);

        // One toggle must be on: the first one is switched on if none is.
        private void Start()
        {
            // Handles only the case where no toggle is on; Unity also switches off all but one
            // when several are on.
            if (!AnyTogglesOn() && Toggles.Count > 0)
            {
                Toggles[0].isOn = true;
            }
        }
    }

    /// <summary>Value between min and max; a press or drag sets it from the pointer's x across the slider's own rect
    /// (left to right).</summary>
    public class Slider : Selectable, IDragHandler
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;
        public SliderEvent onValueChanged = new();

        public float value
        {
            get => m_Value;
            set
            {
                var v = Mathf.Clamp(value, m_MinValue, m_MaxValue);
                if (m_Value != v)
                {
                    m_Value = v;
                    onValueChanged.Invoke(v);
                }
            }
        }

        public override void OnPointerDown(PointerEventData eventData) => UpdateDrag(eventData);

        public virtual void OnDrag(PointerEventData eventData) => UpdateDrag(eventData);

        /// <summary>
        /// Unity maps the pointer across the handle's or fill's container rect and honours
        /// direction and wholeNumbers; here the mapping uses only the slider's own rect, left to
        /// right, with no rounding.
        /// </summary>
        private void UpdateDrag(PointerEventData e)
        {
            var rt = transform as RectTransform;
            if (rt != null && IsActive() && IsInteractable() && e.button == PointerEventData.InputButton.Left &&
                RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, e.position, e.pressEventCamera, out var local) && rt.rect.width > 0f)
            {
                value = Mathf.Lerp(m_MinValue, m_MaxValue, (local.x - rt.rect.xMin) / rt.rect.width);
            }
        }
    }

    /// <summary>Dragging moves content's anchoredPosition along the enabled axes (no clamping, elasticity or inertia).
    /// Content should be a direct child of it.</summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform content;
        public bool horizontal = true;
        public bool vertical = true;
        private Vector2 _pointerStart;
        private Vector2 _contentStart;
        private bool _dragging;

        /// <summary>
        /// This is the ScrollRect's own rect; Unity uses its viewport when one is set, and this
        /// stub has no viewport field.
        /// </summary>
        private RectTransform viewRect => transform as RectTransform;

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || content == null)
            {
                return;
            }
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out _pointerStart);
            _contentStart = content.anchoredPosition;
            _dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (_dragging && IsActive() &&
                RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out var local))
            {
                MoveTo(_contentStart + (local - _pointerStart));
            }
        }

        public virtual void OnEndDrag(PointerEventData eventData) => _dragging = false;

        private void MoveTo(Vector2 target)
        {
            var pos = content.anchoredPosition;
            content.anchoredPosition = new Vector2(horizontal ? target.x : pos.x, vertical ? target.y : pos.y);
        }
    }
}
