/*
 * Pooled overhead bar that shows health as a horizontally scaled fill, the level as one or two
 * digit sprites, and up to three equipment icons. Awake gathers the sprite renderers so that alpha
 * and layer changes reach the whole bar. Spawn subscribes the bar to the global visibility toggle
 * and resets it to level 1 and full health. Return restores full alpha and unsubscribes.
 * Visibility changes fade alpha over 0.2 seconds rather than switching at once.
 */
using System;
using System.Collections.Generic;
using Commons.Tools;
using DG.Tweening;
using UnityEngine;

namespace Characters.Common
{
    public class CharacterHealthBar : MonoBehaviour, IPoolable
    {
        [SerializeField] private CharacterType healthBarOwner;
        private static readonly Color EnemyHealthBarColor = new Color(1f, 0.26f, 0.26f, 1f);
        private static readonly Color AllyHealthBarColor = new Color(0f, 1f, 0.3f, 1f);
        [SerializeField] private SpriteRenderer[] equipRenderers = new SpriteRenderer[3];
        [SerializeField] private SpriteRenderer[] digitRenderers = new SpriteRenderer[2];
        [SerializeField] private Transform fillTrans;
        [SerializeField] private Sprite[] levelNumbers;
        private readonly List<SpriteRenderer> _spriteRenderers = new List<SpriteRenderer>();
        private readonly GameObject[] _showedEquip = new GameObject[3];
        private static readonly Vector3 TensDigitPos = new Vector3(-0.12f, 0, 0);
        private static readonly Vector3 UnitsDigitPos = new Vector3(0.12f, 0, 0);
        private Tween _fadeTween;

        /// <summary>
        /// Editor-time tint and layout by owner: green with slots at x 0 for allies, red with slots
        /// shifted to x 1.334 for any other owner.
        /// </summary>
        private void OnValidate()
        {
            SpriteRenderer mainRenderer = transform.Find("Fill").GetComponent<SpriteRenderer>();
            SpriteRenderer frameRender = transform.Find("LevelFrame").GetComponent<SpriteRenderer>();
            Transform equipSlotGroup = transform.Find("EquipSlotGroup");
            if (healthBarOwner == CharacterType.Ally)
            {
                mainRenderer.color = AllyHealthBarColor;
                frameRender.color = AllyHealthBarColor;
                equipSlotGroup.localPosition =
                    new Vector3(0, equipSlotGroup.localPosition.y);
            }
            else
            {
                mainRenderer.color = EnemyHealthBarColor;
                frameRender.color = EnemyHealthBarColor;
                equipSlotGroup.localPosition = new Vector3(1.334f, equipSlotGroup.localPosition.y);
            }
        }
        private void Awake()
        {
            foreach (SpriteRenderer renderer in GetComponentsInChildren<SpriteRenderer>(true))
            {
                _spriteRenderers.Add(renderer);
            }
            // The serialized equip and digit renderers are added as well, so alpha and layer
            // changes cover them.
            _spriteRenderers.AddRange(equipRenderers);
            _spriteRenderers.AddRange(digitRenderers);
        }
        public void Spawn()
        {
            GlobalEvents.OnHealthBarVisibilityChanged+=SetVisible;
            // Applies the current global setting at once, so a bar spawned after a toggle still
            // matches it.
            SetVisible(Manager.SceneManager.HealthBarVisible);
            UpdateLevel(1);
            SetHealthPercent(1);
            ResetSlotsScale();
        }
        public void Return()
        {
            // Alpha goes back to 1 so the next spawn does not start faded.
            SetAlpha(1);
            ClearEquipSprite();
            Array.Clear(_showedEquip, 0, _showedEquip.Length);
            // Unsubscribing here pairs with Spawn, so a pooled bar does not react while it is in
            // the pool.
            GlobalEvents.OnHealthBarVisibilityChanged-=SetVisible;
        }
        private void SetVisible(bool visible)
        {
            // A fade still running is dropped, so a late fade-out cannot hide a shown bar.
            _fadeTween?.Kill();
            if (visible)
            {
                // The object is activated before the fade-in so the tween can be seen; when
                // hiding, it is deactivated only after the fade-out finishes.
                gameObject.SetActive(true);
                _fadeTween = DOVirtual.Float(0f, 1f, 0.2f, SetAlpha);
            }
            else
            {
                _fadeTween = DOVirtual.Float(1f, 0f, 0.2f, SetAlpha).OnComplete(() =>
                {
                    gameObject.SetActive(false);
                });
            }
        }
        public void UpdateHealth(float lostHealth, float maxHealth)
        {
            if (maxHealth <= 0) return; // 防止除零错误
            // Remaining share of health: 30 lost of 120 gives 0.75. The clamp keeps a lost value
            // above max, or below zero, within 0 to 1.
            float percent = (maxHealth - lostHealth) / maxHealth;
            percent = Mathf.Clamp(percent, 0, 1);
            SetHealthPercent(percent);
        }
        public void SetAlpha(float alpha)
        {
            foreach (var renderer in _spriteRenderers)
            {
                var color = renderer.color;
                color.a = alpha;
                renderer.color = color;
            }
        }

        private void SetHealthPercent(float percent)
        {
            // Only x is scaled, so 0.5 shows a half-length fill; the fill's pivot decides which
            // end shrinks.
            fillTrans.localScale = new Vector3(percent, 1);
        }

        public void UpdateLevel(int level)
        {
            // Levels outside 0 to 99 leave the display unchanged. levelNumbers is indexed by
            // digit, so it needs sprites for 0 to 9.
            if (level < 0 || level > 99) return;
            var tensDigit = level / 10;    // 十位
            var unitsDigit = level % 10;   // 个位
            // Level 27 shows 2 at x -0.12 and 7 at x 0.12. A single digit such as 7 is centered,
            // and the second sprite is cleared.
            if (tensDigit > 0)
            {
                digitRenderers[0].transform.localPosition = TensDigitPos;
                digitRenderers[0].sprite = levelNumbers[tensDigit];
                digitRenderers[1].transform.localPosition = UnitsDigitPos;
                digitRenderers[1].sprite = levelNumbers[unitsDigit];
            }
            else
            {
                digitRenderers[0].transform.localPosition = Vector3.zero;
                digitRenderers[0].sprite = levelNumbers[unitsDigit];
                digitRenderers[1].sprite = null;
            }

        }

        public void SetLayer(int layer)
        {
            foreach (var renderer in _spriteRenderers)
            {
                renderer.gameObject.layer = layer;
            }
        }

        public void UpdateEquip(in List<Equipment> equipList)
        {
            // Every slot is hidden and emptied first, so slots past the new list never keep an old
            // icon.
            ResetSlotsScale();
            ClearEquipSprite();
            // At most three icons are shown: with five items, only the first three appear.
            var equipCount = Mathf.Min(equipList.Count, equipRenderers.Length);
            for (int i = 0; i < equipCount; i++)
            {
                equipRenderers[i].transform.parent.localScale = Vector3.one;
                equipRenderers[i].sprite = equipList[i].data.sprite;
            }
        }

        private void ClearEquipSprite()
        {
            foreach (var spriteRenderer in equipRenderers)
            {
                spriteRenderer.sprite = null;
            }
        }

        private void ResetSlotsScale()
        {
            foreach (var slotRenderer in equipRenderers)
            {
                // A slot is hidden by a zero scale on its parent rather than by deactivation.
                slotRenderer.transform.parent.localScale = Vector3.zero;
            }
        }
    }
}
