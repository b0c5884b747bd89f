// Stand-in for UnityEngine.UI CanvasScaler and GraphicRaycaster (Unity UI package).
// CanvasScaler sets its root screen canvas's scaleFactor (1, or the screen's width over referenceResolution's).
// GraphicRaycaster hits the graphics of its canvas (not those under a nested enabled Canvas) with raycastTarget,
// active and enabled, whose rect contains the pointer and that no parent CanvasGroup blocks; later in the
// hierarchy = drawn on top = higher depth.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }

        public ScaleMode uiScaleMode;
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
            // Scaling with the screen size matches the width (matchWidthOrHeight 0).
            var s = uiScaleMode == ScaleMode.ScaleWithScreenSize ? Screen.width / m_ReferenceResolution.x : 1f;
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

        /// <summary>Null for a screen canvas (screen pixels are its world units), else Camera.main.</summary>
        public override Camera eventCamera => canvas == null || canvas.isScreenSpace ? null : Camera.main;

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
                if (g.raycastTarget && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, sp, cam)
                    && CanvasGroup.AllAbove(t, x => x.blocksRaycasts))
                {
                    results.Add(new RaycastResult
                    {
                        gameObject = g.gameObject,
                        module = this,
                        depth = depth,
                        sortingOrder = c.sortingOrder,
                        distance = cam != null ? t.position.z - cam.transform.position.z : 0f
                    });
                }
            }
            for (var i = 0; i < t.childCount; i++)
            {
                Walk(t.GetChild(i), c, cam, sp, results, ref depth);
            }
        }
    }
}
