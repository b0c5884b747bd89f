/*
 * Holds up to three equipment items on a character and keeps its stats and passive effects in step
 * with them. Adding an item merges its stat modifiers and applies its cloned effects. Removing
 * undoes both in reverse order, then animates the item back to the inventory and raises a global
 * event when the animation completes.
 */
using System.Collections.Generic;
using Characters.Common;
using Commons.Tools;
using Core.ToolKits;
using Items;
using Items.SkillEffects;
using UnityEngine;

namespace Characters.Controller
{
    public class EquipmentManager
    {
        public List<Equipment> EquipList { get; } = new();
        private readonly Character _character;

        public EquipmentManager(Character character)
        {
            _character = character;
        }

        /// <summary>
        /// 添加装备
        /// </summary>
        /// <param name="equipment">装备实例</param>
        /// <returns>是否装备成功</returns>
        public bool AddEquip(Equipment equipment)
        {
            // 检查是否可以装备
            if (!CheckEquip(equipment))
            {
                return false;
            }
            EquipList.Add(equipment);
            // 更新属性
            _character.stats.MergeModifiers(equipment.data.modifiers);

            // 更新特殊被动技能效果
            foreach (var effect in equipment.effectsClone)
            {
                effect.ApplyEffect(in _character);
            }
            _character.healthBar.UpdateEquip(EquipList);
            return true;
        }

        /// <summary>
        /// 卸下装备
        /// </summary>
        /// <param name="equipId">装备的唯一标识</param>
        public void RemoveEquip(string equipId)
        {
            // 检查装备是否存在
            var targetEquip = EquipList.Find(x => x.data.equipId == equipId);
            // Find returns the first item with this equipId, so when non-unique items are
            // duplicated only one is removed per call.
            if (targetEquip is null)
            {
                Core.ToolKits.Log.Warning("RemoveEquip: " + equipId + " not found");
                return;
            }
            EquipList.Remove(targetEquip);

            // Effects are removed before modifiers are split, the reverse of the order in
            // AddEquip.
            foreach (var effect in targetEquip.effectsClone)
            {
                effect.RemoveEffect(in _character);
            }
            // 更新属性
            _character.stats.SplitModifiers(targetEquip.data.modifiers);
            if (!_character.isDeath)
            {
                _character.healthBar.UpdateEquip(EquipList);
            }

            var equipTransform = targetEquip.transform;
            var equipInitPosition = equipTransform.position;
            // doNotRecycle keeps the equipment object alive after the 0.5 s zoom animation, and
            // the removal event fires only when that animation finishes.
            ItemsMoveAnimator.Instance.Register(
                equipTransform,
                TargetType.Inventory,
                equipInitPosition,
                new ItemsMoveParms
                {
                    duration = 0.5f,
                    animateType = ItemsMoveAnimateType.ZoomInOut,
                    doNotRecycle = true,
                    onComplete = () =>
                    {
                        GlobalEvents.NotifyOnEquipRemovedFromCharacter(targetEquip);
                    }
                });
        }

        /// <summary>
        /// 移除所有装备
        /// </summary>
        public void RemoveAllEquip()
        {
            // Walks from the end because each call shrinks EquipList by one, so the list is empty
            // when the loop ends.
            for (int i = EquipList.Count - 1; i >= 0; i--)
            {
                RemoveEquip(EquipList[i].data.equipId);
            }
        }

        /// <summary>
        /// 检查是否可以装备
        /// </summary>
        /// <param name="equipment">装备</param>
        /// <returns>是否可以装备</returns>
        private bool CheckEquip(Equipment equipment)
        {
            // A fourth item is refused whether or not it is unique.
            if (EquipList.Count >= 3)
            {
                return false;
            }
            // Only a unique incoming item is checked against the ids already equipped, so
            // non-unique items may repeat.
            if (equipment.data.isUnique)
            {
                foreach (var equip in EquipList)
                {
                    if(equip.data.equipId == equipment.data.equipId)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
