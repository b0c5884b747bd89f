using System;

namespace Core.Animation
{
    /// <summary>
    /// Returned by FrameAnimation.Play; OnComplete is raised when the set number of plays ends
    /// (never for a looping play). One instance per animation, so listeners stay for later plays.
    /// </summary>
    public class FramesAnimationEvent
    {
        public event Action OnComplete;

        public void NotifyComplete()
        {
            OnComplete?.Invoke();
        }
    }
}
