/*
 * Keeps a shadow sprite, a child of the character, centred under the skeleton mesh's world bounds
 * and stretched to their width in every LateUpdate, after animation has moved the mesh. LockedY
 * can pin the shadow's world height, and SetAlpha fades the sprite.
 */
using UnityEngine;

namespace Characters.Controller
{
    public class CharShadowFitter : MonoBehaviour
    {
        [SerializeField]
        private MeshRenderer skeletonRenderer;

        private const float ShadowPadding = 0.3f;

        public bool LockedY
        {
            get => _isLockedY;
            set
            {
                // Locking captures the parent's world y at that moment; unlocking keeps the old
                // value, which goes unused until the next lock.
                if (value)
                {
                    _lockedPositionY = transform.parent.position.y;
                }
                _isLockedY = value;
            }
        }

        private Transform _parentTransform;
        private float _shadowScaleX;
        private Vector3 _scratchVector;
        private SpriteRenderer _spriteRenderer;
        private float _lockedPositionY;
        private bool _isLockedY;

        private void Awake()
        {
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _parentTransform = transform.parent;
            _shadowScaleX = transform.localScale.x;
        }

        private void OnEnable()
        {
            LockedY = false;
            SetAlpha(1f);
        }

        private void LateUpdate()
        {
            var skeletonBounds = skeletonRenderer.bounds;
            var skeletonX = skeletonBounds.center.x;
            // The width gets 0.3 of padding, so a 1.2-wide skeleton yields 1.5 times the x scale
            // captured in Awake.
            var skeletonWidth = skeletonBounds.size.x + ShadowPadding;

            // Local x is the world offset from the parent to the bounds centre; y is zeroed so the
            // shadow sits at the parent's origin unless locked.
            _scratchVector.Set(skeletonX - _parentTransform.position.x, 0, transform.localPosition.z);
            transform.localPosition = _scratchVector;

            if (_isLockedY)
            {
                _scratchVector.Set(transform.position.x, _lockedPositionY, transform.position.z);
                transform.position = _scratchVector;
            }

            _scratchVector.Set(_shadowScaleX * skeletonWidth, transform.localScale.y, 0);
            transform.localScale = _scratchVector;
        }

        public void SetAlpha(float alpha)
        {
            var spriteColor = _spriteRenderer.color;
            spriteColor.a = alpha;
            _spriteRenderer.color = spriteColor;
        }
    }
}
