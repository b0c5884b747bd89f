/*
 * Shows one card per ally in the game manager's ally data list, each placed in its own slot under
 * the content object. On start the popup hides its canvas if it is showing, records the existing
 * child slots, then runs a coroutine. The coroutine adds pooled slots when there are more allies
 * than slots, waits a frame, and spawns cards five per frame, keyed by ally id.
 */
using System.Collections;
using System.Collections.Generic;
using Characters.Common;
using Commons.Tools;
using Core.ToolKits;
using Core.UI;
using DG.Tweening;
using Items.Cards;
using Manager;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UI.Popups
{
    public class CardDeckPopup : DynamicUI
    {
        /// <summary>
        /// Assigned in Awake, so it holds the most recently awakened popup.
        /// </summary>
        public static CardDeckPopup Instance;
        public GameObject content;
        [SerializeField] private Transform slotPrefab;
        [SerializeField] private Card baseCardPrefab;

        private readonly List<Transform> _slotList = new List<Transform>();
        private readonly Dictionary<string, Card> _cardDictionary = new Dictionary<string, Card>();

        
        protected override void Awake()
        {
            base.Awake();
            Instance = this;
        }

        private void Start()
        {
            if (isShowing) Extensions.SetCanvasActive(root, false);
            
            InitSlotList();
            AddCard();
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for an unknown id, including ids whose cards the
        /// coroutine has not spawned yet.
        /// </summary>
        public Card GetCard(string id) => _cardDictionary[id];
        /// <summary>
        /// Returns a new list, so callers can change it without touching the dictionary.
        /// </summary>
        public List<Card> GetAllCard() => new(_cardDictionary.Values);

        private void InitSlotList()
        {
            for (int i = 0; i < content.transform.childCount; i++)
            {
                _slotList.Add(content.transform.GetChild(i));
            }
        }

        private void AddCard() => StartCoroutine(AddCardCoroutine());

        private IEnumerator AddCardCoroutine()
        {
            AllyDataList allyCardList = GameManager.Instance.allyDataSO;

            int childCount = content.transform.childCount;
            if (allyCardList.Count > childCount)
            {
                // Rounds the shortfall up to a multiple of five; for example, 12 allies and 5
                // slots leave 7 missing, ceil(1.4) is 2, so 10 slots are added.
                int addLoopCount = Mathf.CeilToInt((float)(allyCardList.Count - childCount) / 5) * 5;
                for (int i = 0; i < addLoopCount; i++)
                {
                    Transform slot = PoolManager.Instance.Spawn<Transform>(slotPrefab, PoolType.UICanvas);
                    slot.SetParent(content.transform);
                    slot.transform.localPosition = Vector3.zero;
                    _slotList.Add(slot);
                }
            }
            yield return null;
            
            int count = 0;
            int cardCount = _cardDictionary.Count;
            for (int i = 0; i < allyCardList.Count; i++)
            {
                AllyData data = allyCardList[i];
                // Offsets past cards already stored; with an empty dictionary, ally i goes into
                // slot i.
                int slotIdx = i + cardCount;
                
                Card card = PoolManager.Instance.Spawn<Card>(baseCardPrefab, PoolType.UICanvas, 
                    Vector2.zero, $"Card_{data.charName}");
                card.transform.SetParent(_slotList[slotIdx].transform);
                card.transform.localPosition = Vector3.zero;
                card.Initialize(data);
                card.cardOwner = CardOwner.CardDeckPopup;
                // Dictionary.Add throws if two allies share a charId.
                _cardDictionary.Add(data.charId, card);
                
                // Spreads the spawning across frames, pausing after every fifth card.
                if (++count % 5 == 0) yield return null;
            }
        }
    }
}
