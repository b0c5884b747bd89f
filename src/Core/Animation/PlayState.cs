namespace Core.Animation
{
    /// <summary>
    /// 播放状态
    /// </summary>
    public enum PlayState
    {
        /// <summary>
        /// Playback state of an animation player.
        /// </summary>
        Idle,
        Playing,
        Pause,
    }
}
