/*
 * Manages the player's hand of selected cards. A deck click adds a pooled copy of the card to the
 * hand. A hand click removes that card before the game starts, and selects or deselects it after.
 * SelectedCard holds the hand in order and decides each new card's slot. A pooled placeholder
 * keeps a card's place in the content container while the card itself is lifted onto the top UI
 * canvas. The single Instance set in Awake is how the static fill coroutine reaches the hand, and
 * card moves are 0.3-second DOTween animations whose completion callbacks finish the reparenting
 * or recycling.
 */
using System.Collections;
using System.Collections.Generic;
using Commons.Tools;
using Core.ToolKits;
using DG.Tweening;
using Items.Cards;
using Manager;
using UnityEngine;

namespace UI.Popups
{
    public class CardHandPopup : Core.UI.DynamicUI
    {
        #region 静态实例

        /// <summary>
        /// Set to the last instance that ran Awake; FillEmptyCoroutine and other static-context
        /// callers go through it.
        /// </summary>
        public static CardHandPopup Instance { get; private set; }

        #endregion

        #region 属性参数

        [SerializeField] public GameObject content;
        [SerializeField] private RectTransform cardPlaceholder;

        /// <summary>
        /// Placeholder left by the currently selected card; it is set on select and consumed on
        /// deselect in OnClickHandCard.
        /// </summary>
        private RectTransform _previousPlaceholder;

        /// <summary>
        /// Cards in the hand in the order they were added; its count decides where AddCard places
        /// the next card.
        /// </summary>
        public List<Card> SelectedCard { get; } = new List<Card>();

        #endregion

        protected override void Awake()
        {
            base.Awake();

            Instance = this;
        }

        private void Start()
        {
            if (isShowing) root.SetCanvasActive(false);

            // GlobalEvents keeps these handlers until OnDestroy removes them, so both lists must
            // stay in step.
            GlobalEvents.OnClickHandCard += OnClickHandCard;
            GlobalEvents.OnClickDeckCard += OnClickDeckCard;
            GlobalEvents.OnRemoveCharButtonChanged += OnRemoveCharButtonChanged;
        }

        private void OnDestroy()
        {
            GlobalEvents.OnClickHandCard -= OnClickHandCard;
            GlobalEvents.OnClickDeckCard -= OnClickDeckCard;
            GlobalEvents.OnRemoveCharButtonChanged -= OnRemoveCharButtonChanged;
        }

        private void OnClickHandCard(Card card, bool isSelect)
        {
            if (GameManager.IsStartGame)
            {
                if (isSelect)
                {
                    card.SetGlowHighlight(true);
                    SetAllDark(true, card);

                    // Scale 1.1 makes the placeholder slightly larger than the card, which
                    // Placeholder also moves out to the top UI canvas.
                    _previousPlaceholder = Placeholder(card, 1.1f);
                }
                else
                {
                    card.SetGlowHighlight(false);
                    SetAllDark(false, card);

                    card.transform.SetParent(content.transform);
                    // The sibling index is read from the placeholder before RemovePlaceholder
                    // recycles it and clears the field.
                    card.transform.SetSiblingIndex(_previousPlaceholder.GetSiblingIndex());
                    RemovePlaceholder(ref _previousPlaceholder);
                }
            }
            else
                RemoveCard(card);
        }

        private void OnClickDeckCard(Card card)
        {
            AddCard(card);
        }

        private void OnRemoveCharButtonChanged(bool isActive)
        {
            SetAllDark(isActive);
        }

        /// <summary>
        /// 卡牌添加
        /// </summary>
        public void AddCard(Card card)
        {
            // 生成被添加的卡牌
            Card newCard = PoolManager.Instance.Spawn(card, PoolType.TopUICanvas, (Vector2)card.transform.position, "Card_" + card.data.charName);
            // The copy gets the deck card's data and is owned by the hand, while the deck card is
            // grayed and darkened.
            newCard.Initialize(card.data);
            newCard.cardOwner = CardOwner.CardHandPopup;

            card.SetGray(true);
            card.SetDark(true);

            RectTransform cardRec = card.GetComponent<RectTransform>();
            // Slots stack downward by one card height per card already in the hand, offset by half
            // a height; e.g. height 200 with 2 cards gives y = -100 - 400 = -500.
            Vector2 pos = new Vector2(0, cardRec.sizeDelta.y * -0.5f - SelectedCard.Count * cardRec.sizeDelta.y);
            // The screen-unit offset is converted to UI-scaled world units before being added to
            // the content's world position.
            Vector3 targetPos = content.transform.position + PositionConvert2D.ScreenUnitToUIScaledWorldUnit(pos);

            // The tween starts at the deck card's position, and the copy is parented to content
            // only when the 0.3 s move ends.
            newCard.transform.position = card.transform.position;
            // 添加卡牌动画，然后放入 Content 容器并排列
            newCard.transform.DOMove(targetPos, 0.3f)
                .OnComplete(() => newCard.transform.SetParent(content.transform));

            // Added at once, before the animation ends, so a following AddCard already counts this
            // card when picking its slot.
            SelectedCard.Add(newCard);
        }

        /// <summary>
        /// 卡牌移除
        /// </summary>
        private void RemoveCard(Card card)
        {
            SelectedCard.Remove(card);

            // The placeholder takes the card's slot in content while the card is lifted to the top
            // canvas and flies back to the deck.
            RectTransform placeholder = Placeholder(card);
            // Width is kept and height shrinks to zero over 0.3 s, after which the captured
            // placeholder is recycled.
            Vector2 endSize = new Vector2(card.GetComponent<RectTransform>().sizeDelta.x, 0);
            placeholder.DOSizeDelta(endSize, 0.3f)
                .OnComplete(() => RemovePlaceholder(ref placeholder));
            
            // The matching deck card is found by cardId, and its position is the flight target.
            Card targetCardInDeck = CardDeckPopup.Instance.GetCard(card.cardId);

            card.transform.DOMove(targetCardInDeck.transform.position, 0.3f)
            .OnComplete(() =>
            {
                // After the flight, the hand copy returns to the pool and the deck card becomes
                // normal again and is owned by the deck.
                PoolManager.Instance.Recycle(card);
                targetCardInDeck.SetGray(false);
                targetCardInDeck.SetDark(false);
                targetCardInDeck.cardOwner = CardOwner.CardDeckPopup;
            });
        }
        
        /// <summary>
        /// 占位节点
        /// </summary>
        private RectTransform Placeholder(Card card, float scale = 1)
        {
            RectTransform placeholder = PoolManager.Instance.Spawn(cardPlaceholder, PoolType.TopUICanvas, "CardPlaceholder", "CardPlaceholder");
            placeholder.transform.position = card.transform.position;
            placeholder.transform.localScale = new Vector2(scale, scale);
            placeholder.transform.SetParent(content.transform);
            placeholder.sizeDelta = card.GetComponent<RectTransform>().sizeDelta;
            // The card's sibling index is read before the card is reparented, so the placeholder
            // takes exactly the card's slot.
            placeholder.SetSiblingIndex(card.transform.GetSiblingIndex());

            // The card leaves content for the top UI canvas; the returned placeholder is what
            // holds its slot.
            card.transform.SetParent(GameManager.Instance.topUICanvas.transform);
            return placeholder;
        }

        /// <summary>
        /// 删除占位节点
        /// </summary>
        private static void RemovePlaceholder(ref RectTransform placeholder)
        {
            // The null check makes a repeated release harmless, and nulling the ref clears the
            // caller's field or captured local.
            if (placeholder is null) return;
            PoolManager.Instance.Recycle(placeholder);
            placeholder = null;
        }
        
        /// <summary>
        /// 设置所有选中卡牌的颜色
        /// </summary>
        private void SetAllDark(bool isDark, Card exceptCard = null)
        {
            // With exceptCard null every selected card changes; otherwise only that one card is
            // skipped.
            foreach (var t in SelectedCard)
            {
                if (t != exceptCard)
                    t.SetDark(isDark);
            }
        }

        /// <summary>
        /// 将牌库中没选中的牌填入手牌
        /// </summary>
        public void FillEmptySlot()
        {
            // Nothing starts when the hand already holds Const.MaxHandCard cards.
            if (Instance.SelectedCard.Count >= Const.MaxHandCard) return;

            StartCoroutine(FillEmptyCoroutine());
        }

        static IEnumerator FillEmptyCoroutine()
        {
            // Walks deck cards in order and adds only enabled ones until the hand is full, waiting
            // Const.Wait01Sec after each card visited, whether added or not.
            foreach (Card card in CardDeckPopup.Instance.GetAllCard())
            {
                if (Instance.SelectedCard.Count >= Const.MaxHandCard) break;
                if (card.IsEnable) Instance.AddCard(card);

                yield return Const.Wait01Sec;
            }
        }
    }
}
