/*
 * Shows a detail panel for one selected character: name, Spine model, level, stats, health bar and
 * equipment slots, plus level-up and reset buttons. Selection events open or close it. While it is
 * open, it subscribes to that character's stat, health and death events so the panel refreshes
 * itself; the subscription moves with each new character and is dropped on hide. ShowingCharacter
 * is static and shared, and every update method does nothing while it is null. Level-ups spend
 * experience from ExpCounterPopup and add to the character's levelUpCost, and reset refunds 70
 * percent of that total and strips the equipment.
 */
using System;
using System.Collections.Generic;
using Characters.Common;
using Commons.Tools;
using Core.ToolKits;
using Spine.Unity;
using TMPro;
using UI.Components;
using UI.Counter;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace UI.Popups
{
    public class CharDetailPopup : Core.UI.DynamicUI
    {
        #region 属性参数
        [SerializeField] private TextMeshProUGUI characterNameText;
        [SerializeField] private TextMeshProUGUI levelText;
        [SerializeField] private TextMeshProUGUI healthBarText;
        [SerializeField] private RectTransform healthBar;
        [SerializeField] private RectTransform expBar;

        [SerializeField] private TextMeshProUGUI attackValue;
        [SerializeField] private TextMeshProUGUI defenseValue;
        [SerializeField] private TextMeshProUGUI healthMaxValue;
        [SerializeField] private TextMeshProUGUI attackSpeedValue;
        [SerializeField] private TextMeshProUGUI attackRangeValue;
        [SerializeField] private TextMeshProUGUI critRateValue;
        [SerializeField] private TextMeshProUGUI critMultValue;
        [SerializeField] private TextMeshProUGUI levelCostValue;

        [SerializeField] private SkeletonGraphic characterSkeleton;
        [SerializeField] private Button levelUpButton;
        [SerializeField] private Button resetButton;
        [SerializeField] private Button closeButton;

        /// <summary>
        /// Slot i shows the character's i-th equipment in UpdateEquipInfo.
        /// </summary>
        [SerializeField] private EquipSlot[] equipSlots = new EquipSlot[3];
        /// <summary>
        /// Holding place for equipment not shown in a slot; the slots are emptied into it before
        /// each refresh.
        /// </summary>
        [SerializeField] private GameObject unnecessaryEquipsContainer;

        /// <summary>
        /// Character the panel is bound to, or null when hidden; being static, it is shared by
        /// every instance.
        /// </summary>
        public static Character ShowingCharacter;
        
        /// <summary>
        /// Cost text color while the level-up button is enabled; it turns gray when disabled.
        /// </summary>
        private static readonly Color TextColor = new Color(0.94f, 0.85f, 0.74f);

        #endregion

        #region 生命周期

        private void Start()
        {
            if (isShowing) root.SetCanvasActive(false);

            // Other code is told the panel is open only after the show finishes, and closed as
            // soon as hiding starts.
            OnShowComplete += () => { GlobalEvents.NotifyOnCharDetailPopupShowChanged(true); };
            OnHideStart += () => { GlobalEvents.NotifyOnCharDetailPopupShowChanged(false); };

            levelUpButton.onClick.AddListener(OnLevelUpButtonClick);
            resetButton.onClick.AddListener(OnResetButtonClick);
            closeButton.onClick.AddListener(() => PopupHide());
            
            GlobalEvents.OnExpCountChanged += OnExpCountChanged;
            GlobalEvents.OnSelectCharacter += OnSelectCharacter;
            GlobalEvents.OnEquipAddedToCharacter += OnEquipAddedToCharacter;
        }

        private void OnDestroy()
        {
            GlobalEvents.OnExpCountChanged -= OnExpCountChanged;
            GlobalEvents.OnSelectCharacter -= OnSelectCharacter;
            GlobalEvents.OnEquipAddedToCharacter -= OnEquipAddedToCharacter;
        }
        #endregion
        
        #region 按钮回调

        public void OnLevelUpButtonClick()
        {
            // Guards in order: a dead character, a character at Const.CharMaxLevel, a non-Ally and
            // too little experience each leave everything unchanged.
            if (ShowingCharacter.isDeath) { return; }
            if (ShowingCharacter.stats.Level >= Const.CharMaxLevel) { return; }
            if (!(ShowingCharacter is Ally ally)) { return; }

            int cost = ally.GetUpgradeCost();
            if (ExpCounterPopup.Count < cost) { return; }

            // The cost is spent as a negative AddExp; e.g. 50 experience and a cost of 30 leaves
            // 20.
            ExpCounterPopup.Instance.AddExp(-cost);
            ShowingCharacter.stats.LevelUp();

            // 增加等级提升时总计消耗
            ShowingCharacter.stats.levelUpCost += cost;

            UpdateBaseStatsInfo();
            UpdateButtonState();
        }

        public void OnResetButtonClick()
        {
            // Reset has no guards of its own; UpdateButtonState keeps the button disabled for
            // enemies.
            ShowingCharacter.stats.ResetLevel();

            // Refunds 70% of all level-up spending, truncated: levelUpCost 45 gives 31.5, refunded
            // as 31. The total is zeroed next so the same spending is not refunded twice.
            int exp = (int)(ShowingCharacter.stats.levelUpCost * 0.7f);
            ShowingCharacter.stats.levelUpCost = 0;

            ExpCounterPopup.Instance.AddExp(exp);
            // Reset also takes off all of the character's equipment.
            ShowingCharacter.equipManager.RemoveAllEquip();

            UpdateBaseStatsInfo();
            UpdateButtonState();
        }

        #endregion

        #region 事件回调

        /// <summary>
        /// 英雄经验值变化事件回调
        /// </summary>
        private void OnExpCountChanged(int expChange)
        {
            // Only the button states depend on experience, so nothing else is refreshed, and
            // nothing at all while hidden.
            if (!isShowing) { return; }
            if (ShowingCharacter is null) { return; }

            Log.Info($"当前经验值：{ExpCounterPopup.Count}");

            UpdateButtonState();
        }

        /// <summary>
        /// 选中英雄事件回调
        /// </summary>
        /// <param name="character"></param>
        /// <param name="isSelect"></param>
        private void OnSelectCharacter(Character character, bool isSelect)
        {
            if (isSelect)
            {
                PopupShow(character);
                ShowingCharacter = character;
            }
            else
            {
                // Deselection closes the panel and unbinds the character.
                PopupHide();
                ShowingCharacter = null;
            }
        }

        /// <summary>
        /// 装备添加至英雄事件回调
        /// </summary>
        /// <param name="equipment"></param>
        private void OnEquipAddedToCharacter(Equipment equipment)
        {
            // The equipment is always marked and parked first; the slots are rebuilt only while
            // the panel is showing, without recomputing base stats.
            AddEquip(equipment);
            if (isShowing) { UpdateEquipInfo(isUpdateBaseStats: false); }
        }

        #endregion
        
        #region 对象显示与数据更新

        /// <summary>
        /// 弹窗显示
        /// </summary>
        /// <param name="character">角色</param>
        public void PopupShow(Character character)
        {
            // A null character is ignored and the panel stays as it was.
            if (character is null) { return; }

            // Handlers leave the previous character before joining the new one, so only the shown
            // character's events refresh the panel.
            if (ShowingCharacter is not null) { RemoveStatsChanged(ShowingCharacter); }
            AddStatsChanged(character);
            // Set before the base show and the updates, because every update method reads
            // ShowingCharacter.
            ShowingCharacter = character;

            base.PopupShow();

            UpdateCharCreation();
            UpdateEquipInfo();
            UpdateButtonState();
        }

        /// <summary>
        /// 弹窗隐藏
        /// </summary>
        /// <param name="duration"></param>
        public override void PopupHide(float duration = 0)
        {
            // Hides first, then unhooks the character's events, clears its highlight and unbinds
            // it; with nothing bound only the field is cleared.
            base.PopupHide(duration);

            if (ShowingCharacter is not null)
            {
                RemoveStatsChanged(ShowingCharacter);
                ShowingCharacter.effector.SetHighlight(false);
            }

            ShowingCharacter = null;
        }

        /// <summary>
        /// 添加装备
        /// </summary>
        public void AddEquip(Equipment equipment)
        {
            // Marks the equipment as held by a character and parks it in the spare container until
            // UpdateEquipInfo puts it in a slot.
            equipment.state = EquipmentState.InCharacter;
            equipment.transform.SetParent(unnecessaryEquipsContainer.transform);
        }

        /// <summary>
        /// 变更等级提升按钮状态
        /// </summary>
        /// <param name="isActive"></param>
        private void ActiveLevelUpButton(bool isActive)
        {
            // Does nothing when the button is already in the requested state.
            if (levelUpButton.interactable == isActive) { return; }
            levelUpButton.interactable = isActive;
            levelCostValue.color = isActive ? TextColor : Color.gray;
        }
        
        /// <summary>
        /// 变更重置按钮状态
        /// </summary>
        /// <param name="isActive"></param>
        private void ActiveResetButton(bool isActive)
        {
            if (resetButton.interactable == isActive) { return; }
            resetButton.interactable = isActive;
        }

        /// <summary>
        /// 注册角色属性变化事件
        /// </summary>
        /// <param name="character"></param>
        private void AddStatsChanged(Character character)
        {
            // These three subscriptions must match RemoveStatsChanged exactly, or handlers would
            // stay attached to a previous character.
            character.eventManager.OnStatsChanged += UpdateBaseStatsInfo;
            character.eventManager.OnHealthChanged += UpdateCurCharHealthInfo;
            character.eventManager.OnDeath += OnCharacterDeath;
        }

        /// <summary>
        /// 移除角色属性变化事件
        /// </summary>
        /// <param name="character"></param>
        private void RemoveStatsChanged(Character character)
        {
            // Detaches from ShowingCharacter itself; both callers pass ShowingCharacter, so it is
            // the same object.
            ShowingCharacter.eventManager.OnStatsChanged -= UpdateBaseStatsInfo;
            ShowingCharacter.eventManager.OnHealthChanged -= UpdateCurCharHealthInfo;
            ShowingCharacter.eventManager.OnDeath -= OnCharacterDeath;
        }

        /// <summary>
        /// 角色死亡时回调
        /// </summary>
        private void OnCharacterDeath(bool isNaturalDeath)
        {
            // Death of the shown character closes the panel whether or not the death was natural.
            PopupHide();
        }

        /// <summary>
        /// 更新装备信息
        /// </summary>
        /// <param name="isUpdateBaseStats"></param>
        public void UpdateEquipInfo(bool isUpdateBaseStats = true)
        {
            if (ShowingCharacter is null) { return; }

            foreach (EquipSlot equipSlot in equipSlots)
            {
                Transform content = equipSlot.content.transform;
                // Walks the children backwards because reparenting removes each one from content
                // and shifts the indices after it.
                for (int i = content.childCount - 1; i >= 0; i--)
                {
                    content.GetChild(i).SetParent(unnecessaryEquipsContainer.transform);
                }
            }

            List<Equipment> equipList = ShowingCharacter.equipManager.EquipList;
            // Equipment i goes into slot i, so the list must not be longer than equipSlots.
            for (int i = 0; i < equipList.Count; i++)
            {
                equipSlots[i].ShowEquip(equipList[i]);
            }

            // Callers that only moved equipment pass false to skip the stat refresh.
            if (isUpdateBaseStats) { UpdateBaseStatsInfo(); }
        }
        
        /// <summary>
        /// 角色模型生成与同步
        /// </summary>
        private void UpdateCharCreation()
        {
            if (ShowingCharacter is null) { return; }

            characterNameText.text = ShowingCharacter.charName;

            if (!characterSkeleton.enabled) { characterSkeleton.enabled = true; }
            // Copies the character's skeleton data and reinitializes the graphic with the
            // "starting" animation so the new asset takes effect.
            characterSkeleton.skeletonDataAsset = ShowingCharacter.animator.skeletonDataAsset;
            characterSkeleton.startingAnimation = "starting";
            characterSkeleton.Initialize(true);
        }
        
        /// <summary>
        /// 更新基础属性
        /// </summary>
        private void UpdateBaseStatsInfo()
        {
            if (ShowingCharacter is null) { return; }

            var stats = ShowingCharacter.stats;

            levelText.text = stats.Level.ToString();

            // Only allies have an upgrade cost; other characters show 0.
            if (ShowingCharacter is Ally ally)
            {
                levelCostValue.text = ally.GetUpgradeCost().ToString();
            }
            else
            {
                levelCostValue.text = "0";
            }

            // Attack and defense are truncated to whole numbers.
            UpdateStatText(attackValue, (int)stats.AttackOrigin);
            UpdateStatText(defenseValue, (int)stats.Defense);
            // Decimal stats are rounded to two places: an attack speed of 1.2345 gives
            // round(123.45) = 123, shown as 1.23.
            UpdateStatText(attackSpeedValue, Mathf.Round(stats.AttSpeed * 100) / 100);
            UpdateStatText(attackRangeValue, Mathf.Round(stats.AttRange * 100) / 100);
            UpdateStatText(critRateValue, Mathf.Round(stats.CritRate * 100) / 100);
            UpdateStatText(critMultValue, Mathf.Round(stats.CritMult * 100) / 100);

            // 同步更新健康属性
            UpdateCurCharHealthInfo();
        }

        /// <summary>
        /// 更新当前角色的健康属性上
        /// </summary>
        private void UpdateCurCharHealthInfo()
        {
            if (ShowingCharacter is null) { return; }

            float maxHealth = ShowingCharacter.stats.MaxHealth;
            // Current health is max minus lost health: max 200 and lost 50 give 150, the text
            // 150/200 and a bar scaled to 0.75 in x.
            float currentHealth = maxHealth - ShowingCharacter.stats.LostHealth;

            healthBarText.SetText($"{(int)currentHealth}/{(int)maxHealth}");
            healthBar.localScale = new Vector2(currentHealth / maxHealth, healthBar.localScale.y);

            UpdateStatText(healthMaxValue, (int)maxHealth);

            // A dead character also closes the panel here, since health updates reach this method
            // directly.
            if (ShowingCharacter.isDeath) { PopupHide(); }
        }

        /// <summary>
        /// 更新按钮状态
        /// </summary>
        private void UpdateButtonState()
        {
            if (ShowingCharacter is null) return;

            switch (ShowingCharacter)
            {
                // 删除按钮
                case Enemy:
                    ActiveLevelUpButton(false);
                    ActiveResetButton(false);
                    break;
                
                // 在场盟友的按钮
                case Ally ally:
                    // Level-up is enabled only when experience covers the cost, the level is below
                    // Const.CharMaxLevel and the ally is alive; reset stays enabled for any ally.
                    bool isLevelUpButtonActive = ExpCounterPopup.Count >= ally.GetUpgradeCost();
                    if (ShowingCharacter.stats.Level >= Const.CharMaxLevel) { isLevelUpButtonActive = false; }
                    if (ShowingCharacter.isDeath) { isLevelUpButtonActive = false; }
                    
                    ActiveLevelUpButton(isLevelUpButtonActive);
                    ActiveResetButton(true);
                    break;
                default:
                    // Any character that is neither Enemy nor Ally throws.
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// 将数值转为文本显示在 UI 中
        /// </summary>
        private static void UpdateStatText(TextMeshProUGUI text, float value)
        {
            // Invariant culture keeps '.' as the decimal separator whatever the device locale.
            text.text = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
