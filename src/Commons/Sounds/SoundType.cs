namespace Commons.Sounds
{
    /// <summary>
    /// 声音类型
    /// </summary>
    public enum SoundType
    {
        /// <summary>
        /// 无参数
        /// </summary>
        Null,
        /// <summary>
        /// 音乐类
        /// </summary>
        Music = 2,
        /// <summary>
        /// UI音效
        /// </summary>
        UI_SFX = 1,
        /// <summary>
        /// UI人物语音
        /// </summary>
        UI_Voice = 3,
        /// <summary>
        /// 场景人物语音
        /// </summary>
        Scene_Voice,
        /// <summary>
        /// 场景
        /// </summary>
        Scene_SFX,
        /// <summary>
        /// 场景环境音
        /// </summary>
        Scene_Env,
    }
}
