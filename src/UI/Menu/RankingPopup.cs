/*
 * Popup that only turns its root canvas off at start when isShowing is set.
 */
using Core.ToolKits;
using Core.UI;

namespace UI.Menu
{
    public class RankingPopup : DynamicUI
    {
        private void Start()
        {
            if (isShowing)
                root.SetCanvasActive(false);
        }
    }
}
