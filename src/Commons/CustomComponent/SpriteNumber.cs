/*
 * Shows a string of characters as a row of child SpriteRenderers. Awake maps each sprite by the
 * first character of its name and takes the first sprite's width as the cell width. It then
 * creates maxDigits hidden children. Setting Number truncates the string, hides every child and
 * lays the characters out by alignment. OnTest runs all three steps in one call.
 */
using System.Collections.Generic;
using Commons.CustomComponent;
using UnityEngine;

namespace Commons.CustomComponent
{
    /// <summary>
    ///     优化版动态图片数字显示组件
    /// </summary>
    public class SpriteNumber : MonoBehaviour
    {
        public Sprite[] numberSprites;

        /// <summary>
        /// Sets both the number of child renderers and the longest string shown.
        /// </summary>
        [SerializeField] [Range(1, 10)] private int maxDigits = 2;

        [SerializeField] [Range(0, 2)] private float size = 1;

        [SerializeField] [Range(-10, 10)] private float spacing = 0.5f;

        [SerializeField] private HorizontalAlignment alignment = HorizontalAlignment.Center;

        [SerializeField] private Color color = Color.white;


        [SerializeField] private string number;

        /// <summary>
        /// Keyed by the first character of a sprite's name; TryAdd keeps the first sprite for a
        /// repeated character.
        /// </summary>
        private readonly Dictionary<char, Sprite> _numberDict = new();

        // 对象池管理
        private readonly List<SpriteRenderer> _precreatedRenderers = new();
        private float _charWidth;

        public string Number
        {
            get => number;
            set
            {
                // Longer values keep only their leading characters: with maxDigits 2, "12345"
                // becomes "12".
                if (number.Equals(value)) return;

                if (value.Length > maxDigits)
                {
                    number = value.Substring(0, maxDigits);
                    UpdateDisplay();
                    return;
                }

                number = value;
                UpdateDisplay();
            }
        }

        private void Awake()
        {
            CalculateCharWidth();
            PrecreateDigitObjects();
        }


        public void OnTest()
        {
            CalculateCharWidth();
            PrecreateDigitObjects();
            UpdateDisplay();
        }


        /// <summary>
        ///     预创建对象池
        /// </summary>
        private void PrecreateDigitObjects()
        {
            // On an inactive object nothing happens, so the pool stays empty and UpdateDisplay
            // shows nothing. Otherwise every child SpriteRenderer object is removed first, with
            // Destroy while playing and DestroyImmediate otherwise.
            if (!gameObject.activeInHierarchy) return;

            // 清理现有对象
            foreach (var sr in GetComponentsInChildren<SpriteRenderer>(true))
                if (Application.isPlaying)
                    Destroy(sr.gameObject);
                else
                    DestroyImmediate(sr.gameObject);

            // 预创建最大数量对象
            _precreatedRenderers.Clear();
            for (var i = 0; i < maxDigits; i++)
            {
                var obj = new GameObject($"Digit_{i}");
                obj.transform.SetParent(transform);
                obj.SetActive(false);
                obj.transform.localScale = new Vector2(size, size);
                var sr = obj.AddComponent<SpriteRenderer>();
                _precreatedRenderers.Add(sr);
            }
        }

        /// <summary>
        ///     计算字符宽度（使用最宽字符作为基准）
        /// </summary>
        private void CalculateCharWidth()
        {
            // Without a first sprite, the width and the lookup keep their previous values.
            if (numberSprites is not { Length: > 0 } || numberSprites[0] is null) return;
            _charWidth = numberSprites[0].bounds.size.x * size;
            _numberDict.Clear();
            foreach (var img in numberSprites) _numberDict.TryAdd(img.name[0], img);
        }

        /// <summary>
        ///     更新显示（无GC版本）
        /// </summary>
        private void UpdateDisplay()
        {
            // 隐藏所有对象
            foreach (var sr in _precreatedRenderers) sr?.gameObject.SetActive(false);

            // Each gap is spacing * size * 0.1. With 3 characters of width 1, spacing 0.5 and size
            // 1, the total is 3 + 2 * 0.05 = 3.1.
            var validLength = Mathf.Min(number.Length, maxDigits);
            // 计算总宽度
            var totalWidth = validLength * _charWidth + (validLength - 1) * spacing * size * 0.1f;
            var startPos = CalculateStartPosition(totalWidth);

            // 激活并定位对象
            for (var i = 0; i < validLength; i++)
            {
                if (i >= _precreatedRenderers.Count) break;

                // A character with no sprite stays hidden but keeps its slot, so the characters
                // after it do not close up.
                if (_numberDict.TryGetValue(number[i], out var sp))
                {
                    // Slot i sits i * (width + gap) after the start position.
                    var target = _precreatedRenderers[i].gameObject;
                    var sr = _precreatedRenderers[i];
                    // 设置位置
                    target.transform.localPosition =
                        startPos + new Vector3(i * (_charWidth + spacing * size * 0.1f), 0, 0);

                    sr.sprite = sp;
                    sr.color = color;
                    sr.sortingOrder = 1;
                    target.SetActive(true);
                }
            }
        }

        /// <summary>
        ///     计算起始位置（考虑对齐）
        /// </summary>
        private Vector3 CalculateStartPosition(float totalWidth)
        {
            // Positions are character centres. In the 3.1 example, Center starts at -1.05 and puts
            // the centres at -1.05, 0 and 1.05. Left puts the row's left edge at 0, and Right puts
            // the last character's right edge at 0.
            return alignment switch
            {
                HorizontalAlignment.Left => Vector3.zero + new Vector3(_charWidth * 0.5f, 0, 0),
                HorizontalAlignment.Center => new Vector3(-totalWidth * 0.5f + _charWidth * 0.5f, 0, 0),
                HorizontalAlignment.Right => new Vector3(-totalWidth + _charWidth * 0.5f, 0, 0),
                _ => Vector3.zero
            };
        }
    }
}
