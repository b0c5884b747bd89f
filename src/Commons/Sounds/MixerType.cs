namespace Commons.Sounds
{
    /// <summary>
    /// 音效类型
    /// </summary>
    public enum MixerType
    {
        /// <summary>
        /// 音乐
        /// </summary>
        Music,
        /// <summary>
        /// 音效
        /// </summary>
        SFX,
        /// <summary>
        /// 语音
        /// </summary>
        Voice,
    }
}
