namespace Items.SkillEffects
{
    /// <summary>
    /// What a skill policy does.
    /// </summary>
    public enum PolicyType
    {
        /// <summary>
        /// 伤害效果
        /// </summary>
        Damage,
        /// <summary>
        /// 属性Buff
        /// </summary>
        Buff,
    }
}
