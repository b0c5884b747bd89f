namespace Items.Cards
{
    public enum ResistanceType
    {
        /// <summary>
        /// 拘束，防CC
        /// </summary>
        Restrain,
        /// <summary>
        /// 击飞
        /// </summary>
        Knockback,
        /// <summary>
        /// 防火
        /// </summary>
        Fire,
        /// <summary>
        /// 防冰
        /// </summary>
        Ice,
        /// <summary>
        /// 防物理
        /// </summary>
        Physical,
        /// <summary>
        /// 防毒
        /// </summary>
        Poison,
    }
}
