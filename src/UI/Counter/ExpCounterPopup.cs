/*
 * Keeps a static experience total, shows it as formatted text, and resets it to defaultExpCount in
 * Start. AddExp applies the change, plays floating text and a restartable punch for gains,
 * refreshes the text and broadcasts the change globally.
 */
using Commons.CustomComponent;
using Commons.Tools;
using Core.ToolKits;
using Core.UI;
using DG.Tweening;
using UnityEngine;

namespace UI.Counter
{
    public class ExpCounterPopup : DynamicUI
    {
        public static ExpCounterPopup Instance;
        [SerializeField] Transform floatTextSpawnPoint;
        [SerializeField] TMPro.TextMeshProUGUI value;
        [SerializeField] int defaultExpCount;
        public static int Count { get; private set; } = 10000;
        Tweener _punchTween;

        protected override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        void Start()
        {
            if (isShowing) root.SetCanvasActive(false);
            ClearExpCount();
            UpdateExpText();
        }

        public void AddExp(int expChange)
        {
            // Unlike the bread counter, zero and negative changes still update Count and fire the
            // notification. Only the visual effects are limited to gains.
            if (expChange > 0)
            {
                AssetChangeText.Spawn(expChange, floatTextSpawnPoint.position);
                    
                if (_punchTween == null || _punchTween.IsComplete())
                {
                    _punchTween?.Kill();
                    _punchTween = transform.DOPunchScale(Vector3.one * 0.07f, 0.3f).SetAutoKill(false);
                }
                else _punchTween.Restart();
            }

            Count += expChange;
            UpdateExpText();
            GlobalEvents.NotifyOnExpCountChanged(expChange);
        }

        void UpdateExpText() => value.text = Count.ToString("N0", NumberFormat.GetNumberFormat());

        public void ClearExpCount() => Count = defaultExpCount;
    }
}
