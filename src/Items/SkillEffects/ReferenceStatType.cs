namespace Items.SkillEffects
{
    /// <summary>
    /// Stat that a skill value is calculated from.
    /// </summary>
    public enum ReferenceStatType
    {
        /// <summary>
        /// 攻击力浮动
        /// </summary>
        AttackFloating,
        /// <summary>
        /// 攻击力（原始值）
        /// </summary>
        AttackOrigin,
        /// <summary>
        /// 防御力
        /// </summary>
        Defense,
        /// <summary>
        /// 健康值
        /// </summary>
        Health,
        /// <summary>
        /// 攻击速度
        /// </summary>
        AttSpeed,
        /// <summary>
        /// 攻击范围
        /// </summary>
        AttRange,
        /// <summary>
        /// 暴击率
        /// </summary>
        CritRate,
        /// <summary>
        /// 暴击倍率
        /// </summary>
        CritMult,
        /// <summary>
        /// 伤害
        /// </summary>
        Damage,
    }
}
