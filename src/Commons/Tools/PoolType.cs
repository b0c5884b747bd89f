namespace Commons.Tools
{
    /// <summary>
    /// 对象池类型
    /// </summary>
    public enum PoolType
    {
        /// <summary>
        /// 无对象池类型
        /// </summary>
        None,
        /// <summary>
        /// 子弹
        /// </summary>
        Projectile,
        /// <summary>
        /// 粒子
        /// </summary>
        ParticleSystem,
        /// <summary>
        /// GameObject
        /// </summary>
        GameObject,
        /// <summary>
        /// TopUI Canvas
        /// </summary>
        TopUICanvas,
        /// <summary>
        /// TopScene Canvas
        /// </summary>
        TopSceneCanvas,
        /// <summary>
        /// Scene Canvas
        /// </summary>
        SceneCanvas,
        /// <summary>
        /// UI Canvas
        /// </summary>
        UICanvas,
        /// <summary>
        /// 友军
        /// </summary>
        Ally,
        /// <summary>
        /// 敌军
        /// </summary>
        Enemy,
        /// <summary>
        /// 装备
        /// </summary>
        Equip,
        /// <summary>
        /// 声音
        /// </summary>
        Sound,
    }
}
