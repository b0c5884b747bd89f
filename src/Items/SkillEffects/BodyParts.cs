namespace Items.SkillEffects
{
    /// <summary>
    /// 角色身体部位
    /// </summary>
    public enum BodyParts
    {
        /// <summary>
        /// Body part used as an anchor for effects.
        /// </summary>
        Head,
        Chest,
        Foot,
    }
}
