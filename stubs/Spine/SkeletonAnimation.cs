// Stand-in for spine-unity's SkeletonAnimation and SkeletonGraphic: components holding a SkeletonDataAsset and an
// AnimationState advanced every frame (SkeletonAnimation also a Skeleton: alpha, X scale). Nothing is drawn.
// The skeleton and state are built on first use (Unity builds them in Awake); SkeletonGraphic.Initialize(true) rebuilds.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public bool initialFlipX;
        private Skeleton _skeleton;
        private AnimationState _state;

        public Skeleton skeleton
        {
            get
            {
                Initialize();
                return _skeleton;
            }
        }

        public Skeleton Skeleton => skeleton;

        public AnimationState state
        {
            get
            {
                Initialize();
                return _state;
            }
        }

        public AnimationState AnimationState => state;

        private void Initialize()
        {
            if (_skeleton != null || skeletonDataAsset == null) return;
            _skeleton = new Skeleton { ScaleX = initialFlipX ? -1 : 1 };
            _state = new AnimationState(skeletonDataAsset);
        }

        /// <summary>Advances the animation state by deltaTime.</summary>
        public void Update(float deltaTime)
        {
            state?.Update(deltaTime);
        }

        private void Update()
        {
            Update(Time.deltaTime);
        }
    }

    public class SkeletonGraphic : UnityEngine.UI.MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string startingAnimation = "";
        public bool startingLoop;
        private AnimationState _state;

        /// <summary>Builds the state from skeletonDataAsset and starts startingAnimation on track 0.</summary>
        public void Initialize(bool overwrite)
        {
            if (_state != null && !overwrite || skeletonDataAsset == null) return;
            _state = new AnimationState(skeletonDataAsset);
            if (!string.IsNullOrEmpty(startingAnimation))
            {
                _state.SetAnimation(0, startingAnimation, startingLoop);
                _state.Update(0);
            }
        }

        private void Update()
        {
            Initialize(false);
            _state?.Update(Time.deltaTime);
        }
    }
}
