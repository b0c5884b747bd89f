/*
 * Plays a sprite sequence on a SpriteRenderer. Awake clears the state and Start calls Play; each
 * Update advances at most one frame once frameRate's interval has passed, then handles reaching an
 * end and shows the frame. Play(playTimes) with zero loops forever; otherwise each completed pass
 * is counted, and after playTimes passes the returned event is notified and playback stops. Pause
 * freezes the index and timer, while Stop and Replay reset them.
 */
using UnityEngine;

namespace Core.Animation
{
    public class FrameAnimation : MonoBehaviour
    {
        public SpriteRenderer spriteRenderer;
        public float frameRate = 10;
        public bool isStopLastFrame = true;
        public bool pingPongPlayMode;
        public Vector2 positionOffset;
        public bool flipHorizontal;
        public Sprite[] frames;
        
        private int _currentIndex;
        private bool _isPlayingForward = true;
        private float _timer;
        private PlayState _playState;
        private int _playCompleteTimes = 0;
        private readonly FramesAnimationEvent _animationEvent = new FramesAnimationEvent();
        private bool _hasValidSprites;
        private int _currentFramesLength;
        private int _playTimes;

        /// <summary>
        /// Seconds per frame; frameRate 10 gives 0.1 s.
        /// </summary>
        private float WaitInterval => 1f / frameRate;

        public void Awake()
        {
            ResetAnimationState();
        }

        private void Start()
        {
            Play();
        }
        
        public void Update()
        {
            if (!_hasValidSprites || _playState != PlayState.Playing) return;
            _timer += Time.deltaTime;
            if (_timer < WaitInterval) return;
            // Time past the interval is dropped, so a 0.15 s Update at 10 fps still advances only
            // one sprite, and the next wait starts from zero.
            _timer = 0f;

            UpdateFrameIndex();
            HandleBoundaryConditions();
            spriteRenderer.sprite = frames[_currentIndex];
        }

        public void ResetAnimationState()
        {
            _currentIndex = 0;
            _timer = 0f;
            _playCompleteTimes = 0;
            _isPlayingForward = true;
            _playState = PlayState.Idle;
            spriteRenderer.sprite = null;
        }

        private void UpdateFrameIndex()
        {
            if (pingPongPlayMode)
            {
                if (_isPlayingForward)
                {
                    _currentIndex++;
                    // Ping-pong turns at the ends without stepping past them, so it never goes out
                    // of range; a pass ends back on the first frame, where the boundary step
                    // counts it.
                    if (_currentIndex >= _currentFramesLength - 1)
                        _isPlayingForward = false;
                }
                else
                {
                    _currentIndex--;
                    if (_currentIndex <= 0)
                        _isPlayingForward = true;
                }
            }
            else
            {
                _currentIndex += _isPlayingForward ? 1 : -1;
            }
        }

        private void HandleBoundaryConditions()
        {
            // In normal play the boundary is one step past an end; ping-pong hits it on returning
            // to index 0, so with 4 frames a pass runs 1,2,3,2,1,0 and is counted at 0.
            var reachBoundary = _currentIndex < 0 || _currentIndex >= _currentFramesLength || pingPongPlayMode && _currentIndex == 0;
            if (!reachBoundary)
            {
                return;
            }

            // Zero play times loops forever: the index wraps to the start and no pass is counted.
            if (_playTimes == 0)
            {
                _currentIndex = _isPlayingForward ? 0 : _currentFramesLength - 1;
                _timer = 0f;
            }
            else
            {
                _playCompleteTimes++;
                if (_playCompleteTimes >= _playTimes)
                {
                    _animationEvent.NotifyComplete();
                    Stop();
                    // Stop has reset the index to 0 and cleared the sprite, and Update then shows
                    // frames[_currentIndex], so the animation rests on the last frame, on frame 0
                    // in ping-pong, or on frame 0 when this flag is off.
                    if (isStopLastFrame)
                    {
                        _currentIndex = pingPongPlayMode ? 0 : _currentFramesLength - 1;
                    }
                }
                else
                {
                    _currentIndex = _isPlayingForward ? 0 : _currentFramesLength - 1;
                }
            }
        }

        /// <summary>
        /// Play doesn't reset the index or the completed-pass count, so after Pause it resumes from
        /// the current frame, though the direction is set forward again; it reads frames[0], so
        /// frames must not be empty.
        /// </summary>
        public FramesAnimationEvent Play(int playTimes = 0)
        {
            _playTimes = playTimes;
            enabled = true;
            _playState = PlayState.Playing;
            _isPlayingForward = true;
            _currentFramesLength = frames.Length;
            _hasValidSprites = _currentFramesLength > 0;
            spriteRenderer.flipX = flipHorizontal;
            transform.localPosition = positionOffset;
            spriteRenderer.sprite = frames[0];
            return _animationEvent;
        }

        public void Pause()
        {
            _playState = PlayState.Pause;
        }

        public void Stop()
        {
            _playState = PlayState.Idle;
            ResetAnimationState();
        }
        
        public void Replay()
        {
            Stop();
            // Plays the set number of times again; Stop leaves it as it was.
            Play(_playTimes);
        }
    }
}
