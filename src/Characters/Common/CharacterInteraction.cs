/*
 * Click target for a character that keeps its box collider stretched to the health bar's height.
 * It turns pointer releases into select or deselect events, and a static switch turns off clicks
 * on all characters at once.
 */
using Commons.Tools;
using Core.ToolKits;
using UI;
using UI.Popups;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Characters.Common
{
    public class CharacterInteraction : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private int _frameCount = 0;
        [SerializeField] private CharacterHealthBar healthBar;
        private Character _character;
        private BoxCollider2D _buttonCollider;
        private float _previousColliderHeight;
        private Vector2 _tempSize;
        private Vector2 _tempOffset;
        public static bool IsCharacterClickEnabled;

        private void Awake()
        {
            // Each instance's Awake sets the shared switch back to true.
            IsCharacterClickEnabled = true;
            // A z of -1 puts the click box in front of the character along the z axis.
            transform.position = new Vector3(transform.position.x, transform.position.y, -1);
            _buttonCollider = GetComponent<BoxCollider2D>();
            _character = transform.parent.GetComponentInParent<Character>();
        }

        private void LateUpdate()
        {
            // Runs only on frames allowed by Timer.IsActionFrame with interval 3, and only while
            // clicks are on and the box is enabled.
            if (!Timer.IsActionFrame(ref _frameCount, 3)) return;
            if (!IsCharacterClickEnabled || !_buttonCollider.enabled) return;
            var expectedHeight = healthBar.transform.position.y - _character.transform.position.y;

            // Changes under 0.1 units are ignored, so the collider is not rewritten every time.
            if (Mathf.Abs(expectedHeight - _previousColliderHeight) < 0.1f) return;
            _previousColliderHeight = expectedHeight = Mathf.Abs(expectedHeight);
            _tempSize.Set(_buttonCollider.size.x, expectedHeight);
            _buttonCollider.size = _tempSize;
            // An offset of minus half the height makes the box hang below this object by its full
            // height.
            _tempOffset.Set(_buttonCollider.offset.x, -0.5f * expectedHeight);
            _buttonCollider.offset = _tempOffset;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!IsCharacterClickEnabled || !Manager.GameManager.IsStartGame)
            {
                return;
            }
            if (MapDragger.IsMapMoved)
            {
                return;
            }
            // The previous glow is cleared first, so only one character stays highlighted.
            CharDetailPopup.ShowingCharacter?.effector.SetHighlight(false);
            // Releasing on the character already shown deselects it instead, which makes the click
            // a toggle.
            if (CharDetailPopup.ShowingCharacter == _character)
            {
                GlobalEvents.NotifyOnSelectCharacter(_character, false);
                return;
            }
            _character.effector.SetHighlight(true);
            GlobalEvents.NotifyOnSelectCharacter(_character, true);
        }
    }
}
