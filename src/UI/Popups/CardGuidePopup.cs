/*
 * A popup that pauses the game, lists ally or enemy cards in a grid and shows the chosen card's
 * stats, description, name and animated skeleton. The first PopupShow loads the ally list. The two
 * faction toggles reload with their own list through LoadCardsCoroutine, which recycles the old
 * cards, adds pooled slots when the list outgrows the grid, spawns the new cards a few per frame
 * and selects the first. Guide-card clicks arrive through GlobalEvents and go to ShowCardDetails,
 * which moves the highlight using _lastSelectedCard.
 */
using System.Collections;
using System.Collections.Generic;
using Characters.Common;
using Commons.Sounds;
using Commons.Tools;
using Core.ToolKits;
using Core.UI;
using DG.Tweening;
using Items.Cards;
using Manager;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Popups
{
    public class CardGuidePopup : DynamicUI
    {
        [SerializeField]
        private Transform slotPrefab;
        [SerializeField]
        private Card baseCardPrefab;
        public GameObject content;
        /// <summary>
        /// Grid slots in order: the content's children at Start plus any that LoadCardsCoroutine
        /// adds. Card i goes into slot i, and slots are never removed.
        /// </summary>
        private readonly List<Transform> _slotList = new List<Transform>();
        [SerializeField]
        private Toggle factionAllyToggle;
        [SerializeField]
        private Toggle factionEnemyToggle;
        [SerializeField] 
        private TextMeshProUGUI[] statsTexts = new TextMeshProUGUI[7];

        [SerializeField]
        private TextMeshProUGUI descriptionText;
        [SerializeField]
        private TextMeshProUGUI cardNameText;
        [SerializeField]
        private SkeletonGraphic characterSkeleton;

        private readonly List<Card> _cards = new List<Card>();
        private bool _isInitialized;

        private void Start()
        {
            if(isShowing) root.SetCanvasActive(false);

            InitSlotList();
            factionAllyToggle.onValueChanged.AddListener(OnAllyToggleChanged);
            factionEnemyToggle.onValueChanged.AddListener(OnEnemyToggleChanged);
            GlobalEvents.OnClickGuideCard += OnClickGuideCard;
        }

        public override void PopupHide(float duration = 0)
        {
            characterSkeleton.DOFade(0, 0.2f);
            base.PopupHide(duration);
            // Pairs with the pause in PopupShow.
            GameManager.ResumeGame();
        }

        public override void PopupShow(float duration = 0)
        {
            GameManager.PauseGame();
            base.PopupShow(duration);
            // Undoes the fade-out from PopupHide.
            characterSkeleton.color = Color.white;
            // The ally list is loaded only on the first show; later shows keep whatever list and
            // selection were left.
            if (_isInitialized) return;
            _isInitialized = true;
            // The last state is set first so the toggle callback sees no change and setting isOn
            // does not start a second load.
            _allyToggleLastIsOn = true;
            factionAllyToggle.isOn = true;
            StartCoroutine(LoadCardsCoroutine(GameManager.Instance.allyDataSO.List));
        }
        private void OnDestroy()
        {
            factionAllyToggle.onValueChanged.RemoveListener(OnAllyToggleChanged);
            factionEnemyToggle.onValueChanged.RemoveListener(OnEnemyToggleChanged);
            GlobalEvents.OnClickGuideCard -= OnClickGuideCard;
        }

        private void InitSlotList()
        {
            for (int i = 0; i < content.transform.childCount; i++)
            {
                _slotList.Add(content.transform.GetChild(i));
            }
        }

        private bool _allyToggleLastIsOn;
        private bool _enemyToggleLastIsOn;
        private Card _lastSelectedCard;
        private Coroutine _loadCardsCoroutine;

        private void OnAllyToggleChanged(bool isOn)
        {
            // Repeat callbacks with an unchanged value are ignored, and switching off does
            // nothing. Switching on stops any load still running and starts one for this faction.
            if (_allyToggleLastIsOn == isOn) return;
            _allyToggleLastIsOn = isOn;
            if (!isOn) return;
            if (_loadCardsCoroutine != null) StopCoroutine(_loadCardsCoroutine);
            _loadCardsCoroutine = StartCoroutine(LoadCardsCoroutine(GameManager.Instance.allyDataSO.List));
        }

        private void OnEnemyToggleChanged(bool isOn)
        {
            if (_enemyToggleLastIsOn == isOn) return;
            _enemyToggleLastIsOn = isOn;
            if (!isOn) return;
            if (_loadCardsCoroutine != null) StopCoroutine(_loadCardsCoroutine);
            _loadCardsCoroutine = StartCoroutine(LoadCardsCoroutine(GameManager.Instance.enemyDataSO.List));
        }

        private void OnClickGuideCard(Card card, bool highlight)
        {
            // Clicking the card that is already selected does nothing.
            if (card == _lastSelectedCard) return;
            ShowCardDetails(card, true);
        }
        
        private void ShowCardDetails(Card card, bool playSound)
        {
            // Sounds play only for clicks; the automatic selection after loading passes false.
            if (playSound)
            {
                SoundManager.Instance.PlaySound(card.data.voiceGroup.guideClickedSounds, true);
                SoundManager.Instance.PlaySound(SoundName.SFX_card_selected, MixerType.SFX, true);
            }

            _lastSelectedCard?.SetHighlight(false);
            _lastSelectedCard = card;
            card.SetHighlight(true);
            statsTexts[0].text = card.data.GetStats("攻击力").ToString("",System.Globalization.CultureInfo.CurrentCulture);
            statsTexts[1].text = card.data.GetStats("防御力").ToString("", System.Globalization.CultureInfo.CurrentCulture);
            statsTexts[2].text = card.data.GetStats("生命值").ToString("", System.Globalization.CultureInfo.CurrentCulture);
            statsTexts[3].text = card.data.GetStats("攻击速度").ToString("", System.Globalization.CultureInfo.CurrentCulture);
            statsTexts[4].text = card.data.GetStats("攻击范围").ToString("", System.Globalization.CultureInfo.CurrentCulture);
            statsTexts[5].text = card.data.GetStats("暴击率").ToString("", System.Globalization.CultureInfo.CurrentCulture);
            statsTexts[6].text = card.data.GetStats("暴击倍率").ToString("", System.Globalization.CultureInfo.CurrentCulture);
            descriptionText.text = card.data.description;
            cardNameText.text = card.data.charName;
            // The preview takes the skeleton data of the character prefab's child
            // SkeletonAnimation and reinitialises with it.
            characterSkeleton.skeletonDataAsset = card.data.prefab.GetComponentInChildren<SkeletonAnimation>().skeletonDataAsset;
            characterSkeleton.Initialize(true);
        }

        private IEnumerator LoadCardsCoroutine<T>(List<T> cardList) where T :CardData
        {
            foreach (var card in _cards)
            {
                // Previous cards go back to the pool before the new list is built.
                PoolManager.Instance.Recycle(card);
            }
            _cards.Clear();
            int cardCount = cardList.Count;
            int slotCount = content.transform.childCount;
            if (cardCount > slotCount)
            {
                // Extra slots come in rows of five: 23 cards with 20 slots gives ceil(3/5) × 5 = 5
                // new slots. New slots become children of content, so a later load of the same
                // list adds none.
                int num = Mathf.CeilToInt((cardList.Count - slotCount) / 5f) * 5;
                for (int i = 0; i < num; i++)
                {
                    var newSlot = PoolManager.Instance.Spawn(slotPrefab, PoolType.UICanvas);
                    newSlot.SetParent(content.transform);
                    newSlot.transform.localPosition = Vector3.zero;
                    _slotList.Add(newSlot);
                }
            }

            yield return null;

            int count = 0;
            for (var i = 0; i < cardCount; i++)
            {
                T charData = cardList[i];
                Card newCard = PoolManager.Instance.Spawn(baseCardPrefab, PoolType.UICanvas, Vector2.zero, "Card_" + charData.charName);
                newCard.transform.SetParent(_slotList[i].transform);
                newCard.transform.localPosition = Vector3.zero;
                newCard.Initialize(charData);
                newCard.cardOwner = CardOwner.CardGuidePopup;
                newCard.SetMaskColor(MaskColor.Unessential, true);
                _cards.Add(newCard);
                // Yields after every fourth card, so 23 cards spread over five mid-loop frames.
                if (++count % 4 == 0)
                    yield return null;
            }
            
            yield return null;
            // An empty list selects nothing and leaves the detail panel as it was.
            if(_cards.Count> 0)
            {
                _cards[0].SetHighlight(true);
                ShowCardDetails(_cards[0], false);
                _lastSelectedCard = _cards[0];
            }
        }
    }

}
