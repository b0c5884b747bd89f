// Stand-in for UnityEngine.UI VerticalLayoutGroup (Unity UI package): each frame it stacks its active children from
// the top left of its rect down by their heights, in sibling order (no padding, spacing or child sizing).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : UIBehaviour
    {
        private void LateUpdate()
        {
            var rect = ((RectTransform)transform).rect;
            var y = rect.yMax;
            for (var i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i) is RectTransform child && child.gameObject.activeSelf)
                {
                    child.anchoredPosition = new Vector2(rect.xMin + child.pivot.x * child.sizeDelta.x, y - (1f - child.pivot.y) * child.sizeDelta.y);
                    y -= child.sizeDelta.y;
                }
            }
        }
    }
}
