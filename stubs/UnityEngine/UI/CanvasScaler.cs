// Stand-in for UnityEngine.UI CanvasScaler and GraphicRaycaster (Unity UI package).
// CanvasScaler sets its root screen canvas's scaleFactor (constant, or from referenceResolution vs the screen).
// GraphicRaycaster hits the graphics of its canvas (not those under a nested enabled Canvas) with raycastTarget,
// active and enabled, whose rect contains the pointer and that no parent CanvasGroup blocks; later in the
// hierarchy = drawn on top = higher depth.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

        public ScaleMode uiScaleMode;
        public ScreenMatchMode screenMatchMode;
        public float matchWidthOrHeight;
        public float scaleFactor = 1f;
        [SerializeField] private Vector2 m_ReferenceResolution = new(800f, 600f);

        public Vector2 referenceResolution
        {
            get => m_ReferenceResolution;
            set
            {
                m_ReferenceResolution = value;
                Handle();
            }
        }

        protected override void OnEnable() => Handle();

        private void Handle()
        {
            var canvas = GetComponent<Canvas>();
            if (!isActiveAndEnabled || canvas == null || !canvas.isRootCanvas || !canvas.isScreenSpace)
            {
                return;
            }
            var s = scaleFactor;
            if (uiScaleMode == ScaleMode.ScaleWithScreenSize)
            {
                float w = Screen.width / m_ReferenceResolution.x, h = Screen.height / m_ReferenceResolution.y;
                s = screenMatchMode switch
                {
                    ScreenMatchMode.Expand => Mathf.Min(w, h),
                    ScreenMatchMode.Shrink => Mathf.Max(w, h),
                    _ => MathF.Pow(2f, Mathf.Lerp(MathF.Log2(w), MathF.Log2(h), matchWidthOrHeight))
                };
            }
            if (canvas.scaleFactor != s)
            {
                canvas.scaleFactor = s;
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        private Canvas canvas => GetComponent<Canvas>();

        /// <summary>Null for a screen canvas (screen pixels are its world units), else its worldCamera or Camera.main.</summary>
        public override Camera eventCamera
        {
            get
            {
                var c = canvas;
                if (c == null || c.isScreenSpace)
                {
                    return null;
                }
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        /// <summary>Screen canvases come before everything else, ordered by sortingOrder.</summary>
        public override int sortOrderPriority => canvas != null && canvas.isScreenSpace ? canvas.sortingOrder : int.MinValue;

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var c = canvas;
            if (c == null || !c.isActiveAndEnabled)
            {
                return;
            }
            var depth = 0;
            Walk(transform, c, eventCamera, eventData.position, resultAppendList, ref depth);
        }

        private void Walk(Transform t, Canvas c, Camera cam, Vector2 sp, List<RaycastResult> results, ref int depth)
        {
            if (!t.gameObject.activeInHierarchy || (t != transform && t.TryGetComponent(out Canvas nested) && nested.enabled))
            {
                return;
            }
            if (t.TryGetComponent(out Graphic g) && g.enabled)
            {
                depth++;
                if (g.raycastTarget && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, sp, cam) && Unblocked(t, sp, cam))
                {
                    results.Add(new RaycastResult
                    {
                        gameObject = g.gameObject,
                        module = this,
                        depth = depth,
                        sortingOrder = c.sortingOrder,
                        distance = cam != null ? t.position.z - cam.transform.position.z : 0f,
                        worldPosition = t.position,
                        screenPosition = sp
                    });
                }
            }
            for (var i = 0; i < t.childCount; i++)
            {
                Walk(t.GetChild(i), c, cam, sp, results, ref depth);
            }
        }

        private static bool Unblocked(Transform t, Vector2 sp, Camera cam)
        {
            var groups = true;
            for (; t != null; t = t.parent)
            {
                foreach (var comp in t.GetComponents<Component>())
                {
                    if (comp is not ICanvasRaycastFilter f || (comp is Behaviour b && !b.enabled) || (comp is CanvasGroup && !groups))
                    {
                        continue;
                    }
                    if (!f.IsRaycastLocationValid(sp, cam))
                    {
                        return false;
                    }
                    groups &= !(comp is CanvasGroup g && g.ignoreParentGroups);
                }
            }
            return true;
        }
    }
}
