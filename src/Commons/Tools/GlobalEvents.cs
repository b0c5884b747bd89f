/*
 * Holds static, process-wide events through which map, card, character, UI and game-state code
 * signal each other without direct references. Each event has a Notify method that raises it with
 * the caller's arguments, or does nothing when nobody has subscribed. Handlers run synchronously
 * in subscription order inside the Notify call, and an exception in one handler stops the rest. A
 * static event keeps every subscribed delegate and its target alive until that delegate is
 * removed, so subscribers must unsubscribe when they go away.
 */
using System;
using Items.Cards;
using Characters.Common;

namespace Commons.Tools
{
    public static class GlobalEvents
    {
        // 摄像机缩放事件
        public static event Action<float> OnMapZoom;
        /// <summary>
        /// Passes on the orthographic size the caller supplies; nothing here reads or clamps the
        /// camera.
        /// </summary>
        public static void NotifyOnMapZoom(float orthographicSize) => OnMapZoom?.Invoke(orthographicSize);
        // 地图拖动事件
        public static event Action<MapDragType> OnMapDrag;
        public static void NotifyOnMapDrag(MapDragType mapDragType) => OnMapDrag?.Invoke(mapDragType);
        
        
        
        // 卡片类事件
        public static event Action<int> OnBreadCountChanged;
        /// <summary>
        /// The int is forwarded unchanged; no running total of bread or experience is kept here.
        /// </summary>
        public static void NotifyOnBreadCountChanged(int breadChange) => OnBreadCountChanged?.Invoke(breadChange);
        
        public static event Action<int> OnExpCountChanged;
        public static void NotifyOnExpCountChanged(int expChange) => OnExpCountChanged?.Invoke(expChange);
        
        public static event Action<Card, bool> OnClickHandCard;
        /// <summary>
        /// The bool travels with the card to every handler; this class does not interpret it or
        /// remember the last card.
        /// </summary>
        public static void NotifyOnClickHandCard(Card card, bool highlight) => OnClickHandCard?.Invoke(card, highlight);
        
        public static event Action<Card, bool> OnClickGuideCard;
        public static void NotifyOnClickGuideCard(Card card, bool highlight) => OnClickGuideCard?.Invoke(card, highlight);

        public static event Action<Card> OnClickDeckCard;
        public static void NotifyOnClickDeckCard(Card card) => OnClickDeckCard?.Invoke(card);
        public static event Action<Card> OnCardDropped;
        public static void NotifyOnCardDropped(Card card) => OnCardDropped?.Invoke(card);
        
        
        // 角色类事件
        public static event Action<Character, bool> OnSelectCharacter;
        /// <summary>
        /// A selection and a deselection are both sent through this one event, told apart only by
        /// isSelect.
        /// </summary>
        public static void NotifyOnSelectCharacter(Character character, bool isSelect) => OnSelectCharacter?.Invoke(character, isSelect);
        
        public static event Action<bool> OnRemoveCharButtonChanged;
        public static void NotifyOnRemoveCharButtonChanged(bool isActive) => OnRemoveCharButtonChanged?.Invoke(isActive);
        
        public static event Action<Equipment> OnEquipRemovedFromCharacter;
        public static void NotifyOnEquipRemovedFromCharacter(Equipment equipment) => OnEquipRemovedFromCharacter?.Invoke(equipment);

        public static event Action<Equipment> OnEquipAddedToCharacter;
        public static void NotifyOnEquipAddedToCharacter(Equipment equipment) => OnEquipAddedToCharacter?.Invoke(equipment);
        public static event Action<Equipment> OnEquipBeginDrag;
        public static void NotifyOnEquipBeginDrag(Equipment equipment) => OnEquipBeginDrag?.Invoke(equipment);
        
        public static event Action<Equipment, bool> OnEquipClick;
        public static void NotifyOnEquipClick(Equipment equipment, bool isSelect) => OnEquipClick?.Invoke(equipment, isSelect);
        
        public static event Action<bool> OnCharDetailPopupShowChanged;
        public static void NotifyOnCharDetailPopupShowChanged(bool isShow) => OnCharDetailPopupShowChanged?.Invoke(isShow);


        // UI类事件
        public static event Action<bool> OnHealthBarVisibilityChanged;
        public static void NotifyOnHealthBarVisibilityChanged(bool isShow) => OnHealthBarVisibilityChanged?.Invoke(isShow);
        
        // 游戏状态事件
        public static event Action<bool> OnGameStateChanged;
        /// <summary>
        /// The single bool is the only game-state information the event carries.
        /// </summary>
        public static void NotifyOnGameStateChanged(bool isStartGame) => OnGameStateChanged?.Invoke(isStartGame);
        
    }
}
