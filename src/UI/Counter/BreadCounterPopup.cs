/*
 * Keeps a static bread total and shows it as formatted text, with floating text and a scale punch
 * on gains. Start resets the total to defaultBreadCount and subscribes to card-drop and game-state
 * events, which OnDestroy removes. Dropping a card subtracts its price through AddBread. While a
 * game runs, a coroutine sends a bread icon flying to the counter every periodicityBreadTime
 * seconds, and its arrival adds 25. Every non-zero change updates the text and raises a global
 * bread-changed notification.
 */
using System.Collections;
using Commons.CustomComponent;
using Commons.Tools;
using Core.ToolKits;
using Core.UI;
using DG.Tweening;
using Items;
using Items.Cards;
using UnityEngine;
using PositionType = Core.ToolKits.PositionType;

namespace UI.Counter
{
    public class BreadCounterPopup : DynamicUI
    {
        /// <summary>
        /// Assigned in Awake, so the most recent instance to wake is the one other code reaches.
        /// </summary>
        public static BreadCounterPopup Instance;
        [SerializeField] Transform floatTextSpawnPoint;
        [SerializeField] Sprite breadIcon;
        [SerializeField] TMPro.TextMeshProUGUI value;
        [SerializeField] int defaultBreadCount;
        [SerializeField] int periodicityBreadTime = 20;
        /// <summary>
        /// The initializer of 10000 is replaced by defaultBreadCount when Start runs.
        /// </summary>
        public static int Count { get; private set; } = 10000;
        Coroutine _breadAutoIncrement;
        Tweener _punchTween;
        
        protected override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        void Start()
        {
            if (isShowing) root.SetCanvasActive(false);
            ClearBreadCount();
            UpdateBreadText();
            GlobalEvents.OnCardDropped += OnCardDropped;
            GlobalEvents.OnGameStateChanged += OnGameStateChanged;
        }

        void OnDestroy()
        {
            if (_breadAutoIncrement != null) StopCoroutine(_breadAutoIncrement);

            GlobalEvents.OnCardDropped -= OnCardDropped;
            GlobalEvents.OnGameStateChanged -= OnGameStateChanged;
        }

        void OnGameStateChanged(bool isStartGame)
        {
            if (isStartGame)
                _breadAutoIncrement = StartCoroutine(BreadAutoIncrement(periodicityBreadTime));
            else
            {
                if (_breadAutoIncrement != null) StopCoroutine(_breadAutoIncrement);
            }
        }

        void OnCardDropped(Card card)
        {
            // A card priced 30 becomes AddBread(-30), which skips the gain effects but still
            // lowers Count and notifies.
            AddBread(-card.cardPrice);
        }

        public void AddBread(int breadChange)
        {
            // Only positive changes get floating text and a punch. Zero returns before Count
            // changes or any event fires. Negative values fall through to the update.
            switch (breadChange)
            {
                case > 0:
                    AssetChangeText.Spawn(breadChange, floatTextSpawnPoint.position);
                    // SetAutoKill(false) keeps the finished tween alive, so a gain during a
                    // running punch restarts it instead of stacking a second scale tween.
                    if (_punchTween == null || _punchTween.IsComplete())
                    {
                        _punchTween?.Kill();
                        _punchTween = transform.DOPunchScale(Vector3.one * 0.07f, 0.3f).SetAutoKill(false);
                    }
                    else _punchTween.Restart();
                    break;
                case 0:
                    return;
            }

            Count += breadChange;
            UpdateBreadText();

            GlobalEvents.NotifyOnBreadCountChanged(breadChange);
        }

        public void ClearBreadCount() => Count = defaultBreadCount;

        void UpdateBreadText()
        {
            // "N0" adds group separators and no decimals, so 12345 shows as "12,345" under a
            // comma-grouping format.
            value.text = Count.ToString("N0", NumberFormat.GetNumberFormat());
        }

        public void SpawnBreadAndMove(Vector2 position, int breadCount, PositionType positionType = PositionType.WordPosition)
        {
            // Converts the start point into UI-canvas space. Unrecognised types are used as given.
            position = positionType switch
            {
                PositionType.UIPosition => position,
                PositionType.WordPosition => PositionConvert2D.WorldPointToUIPoint(position, CanvasType.UICanvas),
                PositionType.ScreenPosition => PositionConvert2D.ScreenPointToUIPoint(position),
                _ => position
            };

            // The bread is added only when the icon's move completes, so Count changes after the
            // animation, not at spawn.
            ItemsMoveAnimator.Instance.Register(breadIcon, TargetType.Bread, position, new ItemsMoveParms
            {
                scale = 0.8f,
                animateType = ItemsMoveAnimateType.ZoomInOut,
                onComplete = () => AddBread(breadCount)
            });
        }

        /// <summary>
        /// Runs until OnGameStateChanged(false) or OnDestroy stops it. Each pass starts from the
        /// counter's own position, already in UI space.
        /// </summary>
        IEnumerator BreadAutoIncrement(float duration)
        {
            while (true)
            {
                yield return new WaitForSeconds(duration);
                SpawnBreadAndMove(transform.position, 25, PositionType.UIPosition);
            }
        }
    }
}
