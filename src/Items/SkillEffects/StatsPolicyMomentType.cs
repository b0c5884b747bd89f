namespace Items.SkillEffects
{
    /// <summary>
    /// 角色属性效果生效的时机
    /// </summary>
    public enum StatsPolicyMomentType
    {
        /// <summary>
        /// 发射时
        /// </summary>
        OnShoot,
        /// <summary>
        /// 命中时
        /// </summary>
        OnHit
    }
}
