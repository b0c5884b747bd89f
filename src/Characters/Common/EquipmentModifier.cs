/*
 * Serializable records that change one named stat by a value and an operation. Subclasses fix the
 * source and priority in their constructors: equipment uses priority 1 and multiplies the base
 * value, while buffs use priority 3 and add a duration. StatsType holds the stat names as string
 * constants, which are the keys placed in statsName, and lists them by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Characters.Common
{
    /// <summary>
    /// 属性修正器
    /// </summary>
    [Serializable]
    public class StatsModifier
    {
        public float value; // 修改值
        public ModifierOperation operation; // 修改方式
        public ModifierSourceType sourceType; // 修改来源类型
        /// <summary>
        /// Defaults to the attack stat until set.
        /// </summary>
        public string statsName = StatsType.Attack; // 属性名称
        [UnityEngine.HideInInspector] public int priority; // 优先级（所有子类固定赋值，不要带到Evaluate里）
    }

    /// <summary>
    /// 装备的属性修改器
    /// </summary>
    [Serializable]
    public class EquipmentModifier : StatsModifier
    {
        public EquipmentModifier()
        {
            priority = 1;
            sourceType = ModifierSourceType.Equipment;
            operation = ModifierOperation.BaseMultIncrease; // 乘增基础值
        }
    }

    /// <summary>
    /// Buff的属性修改器
    /// </summary>
    [Serializable]
    public class BuffModifier : StatsModifier
    {
        public float duration; // 持续时长
        public BuffModifier()
        {
            priority = 3;
            // The operation stays at the enum's default value unless it is set.
            sourceType = ModifierSourceType.Buff;
        }
    }
    /// <summary>
    /// 属性类型声明
    /// </summary>
    public struct StatsType
    {
        public const string Attack = "攻击力"; // 角色的基础攻击力
        public const string Defense = "防御力"; // 角色的基础防御力
        public const string Health = "生命值"; // 角色的基础生命值
        public const string AttSpeed = "攻击速度"; // 角色的基础攻击速度
        public const string AttRange = "攻击范围"; // 角色的基础攻击范围
        public const string CritRate = "暴击率"; // 角色的基础暴击率
        public const string CritMult = "暴击倍率"; // 角色的基础暴击倍率
        public const string MoveSpeed = "移动速度"; // 角色的基础移动速度
        public const string ProdTime = "生产时间"; // 角色的基础生产时间
        public const string BreadYield = "生产数量"; // 角色的基础生产数量
        public const string BuffRefreshTime = "Buff刷新时间"; // 角色Buff的刷新时间
        public const string BuffRange = "Buff范围"; // 角色Buff的影响范围

        public static IEnumerable<string> GetStringFieldValues()
        {
            // Const fields are public static fields, so reflection returns all twelve names. The
            // query is lazy and runs again each time the result is enumerated.
            return typeof(StatsType)
                .GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(string))
                .Select(f => (string)f.GetValue(null));
        }
    }
}
