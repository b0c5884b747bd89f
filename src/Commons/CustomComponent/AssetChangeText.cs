/*
 * Shows floating numbers. AssetChangeText writes a signed amount on the top UI canvas, pops it in,
 * drifts it upward while fading, then parks it in a static queue for reuse. DamageText colours a
 * damage number by the victim's side and whether the damage is real, scatters it slightly and
 * marks critical hits with a sprite. InitializePool has to supply the prefab before Spawn finds
 * the queue empty, because that is when Spawn instantiates.
 */
using System;
using System.Collections.Generic;
using DamageNumbersPro;
using DG.Tweening;
using Manager;
using Characters.Common;
using Characters.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Commons.CustomComponent
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class AssetChangeText : MonoBehaviour
    {
        /// <summary>
        /// Distance in local units the text rises after popping in. It is added to the current
        /// local Y, not used as a target.
        /// </summary>
        [SerializeField] 
        private float floatHeight= 50;
        
        /// <summary>
        /// Captured once in Awake. The fade drives alpha to 0, so each reuse restores this colour.
        /// </summary>
        private Color _originColor;
        private TextMeshProUGUI _tmp;
        private RectTransform _rectTransform;
        private Sequence _animationSequence;

        /// <summary>
        /// Shared by all instances and null until InitializePool runs.
        /// </summary>
        private static AssetChangeText _prefab;
        
        public static void InitializePool(AssetChangeText prefab)
        {
            _prefab = prefab;
        }
        
        private void Awake()
        {
            _tmp = GetComponent<TextMeshProUGUI>();
            _rectTransform = GetComponent<RectTransform>();
            _originColor = _tmp.color;
        }

        private void OnEnable()
        {
            // Reactivation from the pool lands here, so the faded colour is reset before the
            // animation restarts.
            _tmp.color = _originColor;
            StartAnimation();
        }

        private void OnDestroy()
        {
            // The queue is static, so destroying any one instance empties it for all of them;
            // later spawns then instantiate new copies.
            AvailableInstances.Clear();
        }

        public static AssetChangeText Spawn(int value, Vector2 position)
        {   
            AssetChangeText instance;
            // SetActive(true) on a pooled instance, like Instantiate on a new one, runs OnEnable,
            // so the animation is already started when the text and position below are set.
            if (AvailableInstances.Count > 0)
            {
                instance = AvailableInstances.Dequeue();
                instance.gameObject.SetActive(true);
            }
            else
            {
                instance = Object.Instantiate(_prefab, GameManager.Instance.topUICanvas.transform);
            }
            
            instance.name = $"AssetChangeText_{value}";
            instance.transform.position = position;
            // The sign is shown with a space: 5 gives "+ 5", -3 gives "- 3", and 0 counts as
            // positive, "+ 0".
            instance._tmp.text = value >= 0 ? $"+ {value}" : $"- {-value}";
            return instance;
        }

        private void StartAnimation()
        {
            // Kills a leftover sequence so two tweens never drive the same transform.
            _animationSequence?.Kill();
            
            // Starting from zero scale lets the 0.2s OutBack ease overshoot past 1 and settle
            // back.
            _rectTransform.localScale = Vector3.zero;
            // After the pop, the rise and the fade run together for 1s. SetUpdate(true) makes the
            // sequence ignore Time.timeScale, so it still finishes while the game is paused. On
            // completion the instance goes back through Recycle.
            _animationSequence = DOTween.Sequence()
                .Append(_rectTransform.DOScale(Vector3.one,0.2f).SetEase(Ease.OutBack))
                .Append(transform.DOLocalMoveY(floatHeight,1f).SetRelative())
                .Join(_tmp.DOFade(0,1f))
                .OnComplete(Recycle)
                .SetUpdate(true);
        }

        private void Recycle()
        {
            gameObject.SetActive(false);
            _animationSequence?.Kill();
            _animationSequence = null;
            AvailableInstances.Enqueue(this);
        }

     
        private static readonly Queue<AssetChangeText> AvailableInstances = new Queue<AssetChangeText>();
    }
    
    
    
    public class DamageText : DamageNumber
    {
        private static readonly Color EnemyDamageColor = new(1, 0.4f, 0.25f);
        private static readonly Color AllyDamageColor = new(0.9f, 0.9f, 0f);
        private static readonly Color EnemyRealDamageColor = Color.white;
        private static readonly Color AllyRealDamageColor = new(1, 1, 0.8f);
        private const float RandomOffset = 0.25f;
        
        /// <summary>
        /// Victim types other than Ally and Enemy throw before anything spawns.
        /// </summary>
        public void Spawn(in CharacterType victimType, in Vector2 startPosition, in AttackInfo attackInfo)
        {
            var color = victimType switch
            {
                CharacterType.Ally => attackInfo.IsRealDamage ? AllyRealDamageColor : AllyDamageColor,
                CharacterType.Enemy => attackInfo.IsRealDamage ? EnemyRealDamageColor : EnemyDamageColor,
                _ => throw new ArgumentOutOfRangeException(nameof(victimType), victimType, null)
            };

            // Adds up to 0.25 units of jitter on each axis so numbers from rapid hits do not land
            // on the same spot.
            var randomOffset = new Vector2(Random.Range(-RandomOffset, RandomOffset), Random.Range(-RandomOffset, RandomOffset));

            // The damage is rounded to the nearest whole number for display.
            var instance = Spawn(startPosition + randomOffset, Mathf.RoundToInt(attackInfo.Damage));
                
            instance.SetColor(color);
            // This is set on every hit, so the left text is turned off again for non-crits.
            instance.enableLeftText = attackInfo.IsCrit;
            if (attackInfo.IsCrit)
            {
                instance.leftText = $"<sprite name=\"crit_icon\" color=\"{ColorToHex(color)}\">";
            }
        }

        private static string ColorToHex(Color color)
        {
            // Each channel is scaled to 0–255, truncated and clamped. EnemyDamageColor (1, 0.4,
            // 0.25) gives 255, 102, 63, which becomes "#FF663F". Alpha is dropped.
            int ConvertChannel(float value) => 
                Mathf.Clamp((int)(value * 255), 0, 255);

            return $"#{ConvertChannel(color.r):X2}" +
                   $"{ConvertChannel(color.g):X2}" +
                   $"{ConvertChannel(color.b):X2}";
        }
    }
}
