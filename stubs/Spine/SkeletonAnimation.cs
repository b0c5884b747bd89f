// Stand-in for spine-unity's SkeletonRenderer, SkeletonAnimation and SkeletonGraphic: components holding a
// SkeletonDataAsset, a Skeleton (colour, scale) and an AnimationState advanced every frame. Nothing is drawn.
// The skeleton and state are built on first use (Unity builds them in Awake) and rebuilt by Initialize(true).
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public bool initialFlipX;
        public bool initialFlipY;
        private Skeleton _skeleton;

        public Skeleton skeleton
        {
            get
            {
                Initialize(false);
                return _skeleton;
            }
        }

        public Skeleton Skeleton => skeleton;
        public bool valid => _skeleton != null;

        public virtual void Initialize(bool overwrite)
        {
            if (_skeleton != null && !overwrite || skeletonDataAsset == null) return;
            _skeleton = new Skeleton { ScaleX = initialFlipX ? -1 : 1, ScaleY = initialFlipY ? -1 : 1 };
        }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        public float timeScale = 1;
        public bool unscaledTime;
        private AnimationState _state;

        public AnimationState state
        {
            get
            {
                Initialize(false);
                return _state;
            }
        }

        public AnimationState AnimationState => state;

        public override void Initialize(bool overwrite)
        {
            if (valid && !overwrite || skeletonDataAsset == null) return;
            base.Initialize(true);
            _state = new AnimationState(skeletonDataAsset);
        }

        /// <summary>Advances the animation state by deltaTime (times timeScale).</summary>
        public void Update(float deltaTime)
        {
            state?.Update(deltaTime * timeScale);
        }

        private void Update()
        {
            Update(unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }
    }

    public class SkeletonGraphic : UnityEngine.UI.MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string startingAnimation = "";
        public bool startingLoop;
        public bool initialFlipX;
        public float timeScale = 1;
        public bool unscaledTime;
        private Skeleton _skeleton;
        private AnimationState _state;

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return _skeleton;
            }
        }

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return _state;
            }
        }

        public bool IsValid => _skeleton != null;

        /// <summary>Builds the skeleton and state from skeletonDataAsset and starts startingAnimation on track 0.</summary>
        public void Initialize(bool overwrite)
        {
            if (IsValid && !overwrite || skeletonDataAsset == null) return;
            _skeleton = new Skeleton { ScaleX = initialFlipX ? -1 : 1 };
            _state = new AnimationState(skeletonDataAsset);
            if (!string.IsNullOrEmpty(startingAnimation))
            {
                _state.SetAnimation(0, startingAnimation, startingLoop);
                _state.Update(0);
            }
        }

        public void Update(float deltaTime)
        {
            AnimationState?.Update(deltaTime * timeScale);
        }

        private void Update()
        {
            Update(unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
        }
    }
}
