/*
 * Popup holding a static coin total that starts at 10,000; ClearCoinCount resets it to
 * DefaultCoinCount, itself a settable static. It starts hidden when isShowing is set.
 */
using Core.ToolKits;
using Core.UI;
using TMPro;
using UnityEngine;

namespace UI.Counter
{
    public class CoinCounterPopup : DynamicUI
    {
        public GameObject icon;
        public TextMeshProUGUI value;

        public static int DefaultCoinCount = 10_000;
        public static int CoinCount { get; private set; } = 10_000;

        private void Start()
        {
            if (isShowing)
                root.SetCanvasActive(false);
        }

        public static void ClearCoinCount()
        {
            CoinCount = DefaultCoinCount;
        }
    }
}
