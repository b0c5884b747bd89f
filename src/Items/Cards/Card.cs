/*
 * Drives one card's look and input in the deck, hand and guide popups. Hand cards follow a Ready,
 * Waiting and Cooling state machine, driven by GlobalEvents.OnBreadCountChanged and a cooldown
 * coroutine. That state and the gray, dark and mask flags decide IsEnable. Clicks go to a
 * different GlobalEvents call for each owner. Drags are forwarded to a parent ScrollRect until the
 * pointer moves far enough right; then a marker card follows the pointer over cells, and releasing
 * it over an inactive cell spawns an ally. The static SelectedCard, GlowCard and MarkerCard are
 * shared by all cards.
 */
using System;
using System.Collections;
using Characters.Common;
using Commons.CustomComponent;
using Commons.Sounds;
using Commons.Tools;
using Core.ToolKits;
using Manager;
using TMPro;
using UI;
using UI.Counter;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Items.Cards
{
    /// <summary>
    /// A card in the deck, hand or guide popup. Hand cards track bread cost and cooldown. Dragging
    /// a card to the right makes a marker that can be dropped on a free cell to spawn an ally.
    /// </summary>
    public class Card : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Decides which behaviour applies: only CardHandPopup cards track bread and change state,
        /// guide cards never start a placement drag, and each owner raises its own click event.
        /// </summary>
        public CardOwner cardOwner = CardOwner.CardDeckPopup;
        public ShapeImage cardImage;
        public TextMeshProUGUI priceText;
        public Image cardGlow;
        public Image cardMaskImage;
        [HideInInspector]
        public float cardCd;
        [HideInInspector]
        public int cardPrice;
        public CardState cardState = CardState.Ready;

        /// <summary>
        /// Each flag disables the card on its own, and IsEnable is true only while all three are
        /// false.
        /// </summary>
        private bool _isGray;
        private bool _isDark;
        private bool _isMask;

        /// <summary>
        /// Static, so it is shared by every card: while any card is dragging, OnClicked on every
        /// card returns early.
        /// </summary>
        private static bool _isDragging;

        /// <summary>
        /// Looked up again in each OnBeginDrag and may be null when no parent has a ScrollRect,
        /// which is why every forwarding call uses ?. on it.
        /// </summary>
        private ScrollRect _scrollRect;
        private Button _button;
        
        private Vector2 _dragStartPosition;

        /// <summary>
        /// The cell under the pointer at the last horizontal drag step; OnEndDrag spawns the ally
        /// there if that cell is not active.
        /// </summary>
        private Cell _currentHitCell;

        private int _cellLayerMask;
        private Color _priceTextOriginalColor;
        /// <summary>
        /// Cached property id; SetGray writes 1 or 0 to it on this card's own material copy.
        /// </summary>
        private static readonly int GrayBlend = Shader.PropertyToID("_GrayBlend");
        private static readonly Color MaskUnclickableColor = new Color(0f, 0f, 0f, 0.7f);
        private static readonly Color MaskUnessentialColor = new Color(0f, 0f, 0f, 0.5f);
        
        /// <summary>
        /// SelectedCard marks the card being placed or glowing, GlowCard the card currently
        /// glowing, and MarkerCard the single drag marker, which is created only when none exists.
        /// </summary>
        public static Card SelectedCard { get; private set; }
        public static Card GlowCard { get; private set; }
        public static ShapeImage MarkerCard { get; private set; }
        /// <summary>
        /// When true, a card entering Cooling skips the cooldown and is set straight to Ready or
        /// Waiting from the bread count.
        /// </summary>
        public static bool NoRecharge = false;

        public string cardId { get; private set; }
        public CardData data { get; private set; }
        public bool IsEnable => !_isGray && !_isDark && !_isMask; 
        public bool isGlow { get; private set; }
        public bool isHighlight { get; private set; }
        /// <summary>
        /// Rightward distance that turns a drag from scrolling into placing: 2% of screen width
        /// times the canvas scale factor, e.g. 1920 px at scale 1 gives 38.4 px.
        /// </summary>
        private static float HorizontalMoveThreshold => 
            Screen.width * GameManager.Instance.uiCanvas.scaleFactor * 0.02f;

        // 初始化卡牌
        public void Initialize<T>(T cardData) where T : CardData
        {
            data = cardData;
            cardId = cardData.charId;
            
            cardImage.sprite = cardData.cardSprite;
            cardMaskImage.sprite = cardData.cardSprite;
            
            // Starts with the mask hidden but tinted the Unclickable color.
            SetMaskColor(MaskColor.Unclickable, false);
            SetHighlight(false);
            
            // Only ally data carries a price and cooldown; enemy data gets 0 for both, and any
            // other CardData subtype leaves cardCd, cardPrice and the price text as they were.
            if (cardData is AllyData ally)
            {
                cardCd = ally.cardCd;
                cardPrice = ally.cardPrice;
                priceText.text = cardPrice.ToString();
            } else if (cardData is EnemyData)
            {
                cardCd = 0;
                cardPrice = 0;
                priceText.text = cardPrice.ToString();
            }
        }

        private void Awake() =>  InitializeComponents();

        private void Start()
        {
            // Hand cards begin as Ready or Waiting from the current bread count; for other owners
            // TransitionToState ignores the call.
            TransitionToStateByBreadCount();
            // The same owner check in OnDestroy keeps subscribe and unsubscribe paired; only hand
            // cards follow the bread count.
            if (cardOwner == CardOwner.CardHandPopup)
            {
                GlobalEvents.OnBreadCountChanged += OnBreadCountChanged;
            }
        }

        private void OnDestroy()
        {
            if (cardOwner == CardOwner.CardHandPopup)
            {
                GlobalEvents.OnBreadCountChanged -= OnBreadCountChanged;
            }
        }

        private void OnBreadCountChanged(int breadChange)
        {
            // A cooling card keeps its state until the cooldown finishes, so only its gray look
            // follows the count; otherwise the card switches between Ready and Waiting.
            if (cardState == CardState.Cooling)
            {
                SetGray(BreadCounterPopup.Count < cardPrice);
            }
            else
            {
                TransitionToStateByBreadCount();
            }
        }
        
        private void InitializeComponents()
        {
            // Requires a Button on the same GameObject.
            _button = GetComponent<Button>();
            _button.transition = Selectable.Transition.None;
            _button.onClick.AddListener(OnClicked);

            _cellLayerMask = LayerMask.GetMask("Cell");
            _priceTextOriginalColor = priceText.color;
            // Gives each card its own material instance, so writing _GrayBlend grays only this
            // card and not every card sharing the original material.
            cardImage.material = new Material(cardImage.material);

            // The cooldown sweep needs a Filled image. A mask of another type is switched to
            // Filled with radial fill; a mask that is already Filled keeps its fill method.
            if (cardMaskImage.type != Image.Type.Filled)
            {
                cardMaskImage.type = Image.Type.Filled;
                cardMaskImage.fillMethod = Image.FillMethod.Radial360;
            }
        }

        #region 拖拽卡牌

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Every drag event is forwarded to the parent scroll view, so the list still scrolls
            // when the drag never turns into a placement.
            _scrollRect = GetComponentInParent<ScrollRect>();

            _scrollRect?.OnBeginDrag(eventData);

            // Disabled, glowing and guide cards still scroll the list but never start a placement.
            if (!IsEnable || isGlow || cardOwner == CardOwner.CardGuidePopup)
            {
                _isDragging = false;
                return;
            }
            _isDragging = true;
            // Both this start point and eventData.position in OnDrag are screen pixel coordinates,
            // so OnDrag can subtract one from the other.
            _dragStartPosition = Input.mousePosition;
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Before the game starts, dragging only scrolls, even on enabled cards.
            if (!GameManager.IsStartGame)
            {
                _scrollRect?.OnDrag(eventData);
                return;
            }
            
            if (!_isDragging) return;

            // Only rightward movement counts: with a 38.4 px threshold, a pointer 50 px right of
            // the start places the card, while 20 px right or any move to the left scrolls and
            // drops any marker already made.
            if (eventData.position.x - _dragStartPosition.x > HorizontalMoveThreshold)
            {
                HandleHorizontalDrag(eventData.position);
            }
            else
            {
                _scrollRect?.OnDrag(eventData);
                RemoveTemporaryCard();
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            _scrollRect?.OnEndDrag(eventData);

            if (!_isDragging)
            {
                return;
            }
            
            _isDragging = false;
            
            // Spawning happens only over a cell that is not active. The marker is handed to that
            // cell, and MarkerCard and _currentHitCell are cleared first, so RemoveTemporaryCard
            // below returns at once and does not recycle the marker.
            if (_currentHitCell != null && !_currentHitCell.isActive)
            {
                SpawnFactory.SpawnAlly(this, _currentHitCell);
                _currentHitCell.SetLightMarker();
                _currentHitCell.SetShapeCard(MarkerCard);
                _currentHitCell = null;
                MarkerCard = null;
                GlobalEvents.NotifyOnCardDropped(this);
            }
            
            // On any other release, RemoveTemporaryCard recycles the marker if one exists.
            SelectedCard = null;
            RemoveTemporaryCard();
        }

        // 单机卡牌
        private void OnClicked()
        {
            if (!IsEnable || _isDragging)
            {
                return;
            }

            switch (cardOwner)
            {
                case CardOwner.CardDeckPopup:
                    SoundManager.Instance.PlaySound(SoundName.SFX_card_fly, MixerType.SFX, true);
                    SoundManager.Instance.PlaySound(data.voiceGroup.guideClickedSounds, true);
                    GlobalEvents.NotifyOnClickDeckCard(this);
                    break;
                case CardOwner.CardHandPopup:
                {
                    SoundManager.Instance.PlaySound(isGlow ? SoundName.SFX_card_cancel : SoundName.SFX_card_selected, 
                        MixerType.SFX, true);
                    // The second argument is true only for a card that is not glowing once the
                    // game has started; clicking an already glowing card plays the cancel sound
                    // and passes false.
                    GlobalEvents.NotifyOnClickHandCard(this, GameManager.IsStartGame && !isGlow);
                    break;
                }
                case CardOwner.CardGuidePopup:
                    GlobalEvents.NotifyOnClickGuideCard(this, isHighlight);
                    break;
                default:
                    // An owner value outside the three handled cases throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion
        
        // 复原卡牌UI样式
        private static void RestoreCardAppearance(ShapeImage card)
        {
            // Used when the marker is created and each time the hovered cell changes, so the
            // marker is reset under the top UI canvas at the on-cell scale before a free cell
            // receives it.
            card.transform.SetParent(GameManager.Instance.topUICanvas.transform);
            card.transform.localScale = Cell.CardScaleOnCell;
            card.offset = 0f;
            card.color = Color.white;
        }

        public void TransitionToState(CardState newState)
        {
            // Only hand cards change state. Repeating the current state does nothing, which also
            // stops a second cooldown coroutine from starting.
            if (cardOwner != CardOwner.CardHandPopup) return;
            if (cardState == newState) return;

            // cardState is stored before the switch because SetDark(false) in the Ready case
            // refuses to undarken unless cardState is already Ready.
            cardState = newState;

            switch (newState)
            {
                case CardState.Ready:
                    // While another card glows, a card that becomes Ready stays dark.
                    if (GlowCard == null || GlowCard == this)
                    {
                        SetDark(false);
                    }
                    SetGray(false);
                    SetMaskFillAmount(0f);
                    break;

                case CardState.Waiting:
                    SetGray(true);
                    SetDark(true);
                    SetMaskFillAmount(0f);
                    break;

                case CardState.Cooling:
                    // A cooling card is darkened every time but grayed only if it also cannot
                    // afford its price.
                    if (BreadCounterPopup.Count < cardPrice) SetGray(true);
                    SetDark(true);
                    if (NoRecharge)
                    {
                        TransitionToStateByBreadCount();
                        break;
                    }
                    // The coroutine belongs to this MonoBehaviour, so deactivating or destroying
                    // the card stops it and the card stays in Cooling.
                    StartCoroutine(CooldownRoutine());
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(newState), newState, null);
            }
        }

        private IEnumerator CooldownRoutine()
        {
            // The mask fill runs from full to empty over cardCd seconds; with cardCd 5, after 1 s
            // the fill is about 0.8. When the loop ends, the state is worked out again from the
            // bread count, and both Ready and Waiting hide the mask.
            float timer = 0f;
            while (timer < cardCd)
            {
                timer += Time.deltaTime;
                SetMaskFillAmount(1f - timer / cardCd);
                yield return null;
            }
            TransitionToStateByBreadCount();
        }

        private void TransitionToStateByBreadCount()
        {
            // A count equal to the price is enough: with price 3, 3 bread gives Ready and 2 gives
            // Waiting.
            CardState newState = BreadCounterPopup.Count >= cardPrice ? CardState.Ready : CardState.Waiting;
            TransitionToState(newState);
        }

        // 置灰卡牌
        public void SetGray(bool isGray)
        {
            if (isGray == _isGray) return;
            // A card cannot be ungrayed while bread is short, whoever asks.
            if (!isGray && BreadCounterPopup.Count < cardPrice) return;
            
            _isGray = isGray;
            cardImage.material.SetInt(GrayBlend, isGray ? 1 : 0);
            
            UpdateTextColor();
        }
        
        // 显示卡牌待选中状态
        public void SetDark(bool isDark)
        {
            if (isDark == _isDark) return;
            
            if (!isDark)
            {
                // Undarkening also needs the card to be Ready, so Waiting and Cooling cards stay
                // dark even when bread is enough.
                if (BreadCounterPopup.Count < cardPrice || cardState != CardState.Ready)
                    return;
            }
            
            _isDark = isDark;
            cardImage.color = isDark ? MyColor.GrayColor : Color.white;
            
            UpdateTextColor();
        }
        
        private void UpdateTextColor()
        {
            // Gray takes priority over dark. Dark multiplies all four channels by 0.7, alpha
            // included.
            if (_isGray)
            {
                priceText.color = MyColor.GrayColor;
            }
            else if (_isDark)
            {
                priceText.color = _priceTextOriginalColor * 0.7f;
            }
            else
            {
                priceText.color = _priceTextOriginalColor;
            }
        }

        // 选中时亮边
        public void SetGlowHighlight(bool glow)
        {
            // Sets or clears the shared SelectedCard and GlowCard no matter which card held them,
            // and scales the card to 110% while it glows.
            isGlow = glow;
            SelectedCard = glow ? this : null;
            GlowCard = glow ? this : null;

            cardGlow.gameObject.SetActive(glow);
            
            transform.localScale = glow ? Vector2.one * 1.1f : Vector2.one;
        }

        public void SetHighlight(bool highlight)
        {
            if (highlight == isHighlight) return;

            isHighlight = highlight;
            
            transform.localScale = highlight ? Vector2.one * 1.1f : Vector2.one;
            
            // An unhighlighted card shows the Unessential mask at half opacity; a highlighted one
            // hides the mask and is enlarged.
            SetMaskColor(highlight ? MaskColor.Unclickable : MaskColor.Unessential, !highlight);
        }

        // 冷却动画
        private void SetMaskFillAmount(float fillAmount)
        {
            // Any positive fill marks the card masked, which keeps it disabled through IsEnable
            // until the cooldown ends.
            _isMask = fillAmount > 0;
            
            if (fillAmount == 0f)
            {
                cardMaskImage.gameObject.SetActive(false);
                return;
            }
            if (!cardMaskImage.gameObject.activeSelf)
            {
                cardMaskImage.gameObject.SetActive(true);
            }
            cardMaskImage.fillAmount = fillAmount;
        }

        public void SetMaskColor(MaskColor maskColor, bool isActive)
        {
            // Unknown enum values keep the current color, so only the visibility changes.
            cardMaskImage.color = maskColor switch
            {
                MaskColor.Unclickable => MaskUnclickableColor,
                MaskColor.Unessential => MaskUnessentialColor,
                _ => cardMaskImage.color
            };
            
            if (isActive)
            {
                if (!cardMaskImage.gameObject.activeSelf)
                {
                    cardMaskImage.gameObject.SetActive(true);
                }
            }
            else
            {
                if (cardMaskImage.gameObject.activeSelf)
                {
                    cardMaskImage.gameObject.SetActive(false);
                }
            }
        }
        
        #region 拖拽卡牌的方法

        // 生成卡牌
        private void HandleHorizontalDrag(Vector2 mousePosition)
        {
            // The first horizontal step of a drag creates the marker and shows the cell guides;
            // later steps only move it or hand it to a cell.
            if (MarkerCard == null)
            {
                SelectedCard = this;
                MarkerCard = SpawnFactory.SpawnNoMaskCard(this);
                MarkerCard.transform.localScale = Cell.CardScaleOnCell;
                CellManager.Instance.ShowCellGuides(true);
                RestoreCardAppearance(MarkerCard);
            }
            var uiPoint = PositionConvert2D.ScreenPointToUIPoint(mousePosition);

            // The screen point is turned into a world point and tested only against colliders on
            // the Cell layer; the UI point is used to move the marker.
            var hit = Physics2D.OverlapPoint(PositionConvert2D.ScreenPointToWorldPoint(mousePosition), _cellLayerMask);
            
            var cell = hit != null ? hit.GetComponent<Cell>() : null;

            // The marker is restyled only when the hovered cell changes, not on every drag event.
            if (cell != _currentHitCell)
            {
                _currentHitCell = cell;
                RestoreCardAppearance(MarkerCard);
                if (cell != null && !cell.isActive)
                {
                    cell.SetShapeCard(MarkerCard);
                }
            }

            // Over no cell or over an active cell the marker follows the pointer; over a free cell
            // it stays where that cell placed it.
            if (cell == null || cell.isActive)
            {
                MarkerCard.transform.position = uiPoint; 
            }
        }

        // 取消卡牌
        private void RemoveTemporaryCard()
        {
            // With no marker, nothing was shown, so there is nothing to hide or recycle.
            if (MarkerCard == null)
            {
                return;
            }
            
            CellManager.Instance.ShowCellGuides(false);
            
            if (MarkerCard == null)
            {
                return;
            }
            
            // The marker goes back to the pool and the hovered cell is forgotten, so the next
            // rightward move builds a new marker.
            PoolManager.Instance.Recycle(MarkerCard);
            
            MarkerCard = null;
            _currentHitCell = null;
        }

        #endregion
    }
}
