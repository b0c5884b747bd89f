/*
 * UI version of the sprite number display, built from child Image components instead of
 * SpriteRenderers. Awake measures the cell width from the first sprite and creates maxDigits
 * hidden Image children. Assigning Number truncates it, hides every child and places each
 * character in its slot according to alignment. OnTest runs the same three steps in one call.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Commons.CustomComponent
{
    /// <summary>
    ///     优化版动态图片数字显示组件
    /// </summary>
    public class SpriteNumberGUI : MonoBehaviour
    {
        // 对象池管理
        private readonly List<Image> _precreatedRenderers = new();

        private readonly Dictionary<char, Sprite> _numberDict = new();

        /// <summary>
        /// As in the world-space version, each character picks the sprite whose name starts with it.
        /// </summary>
        [SerializeField] private string number;

        public Sprite[] numberSprites;

        /// <summary>
        /// Also the longest string shown; the setter cuts off any extra characters.
        /// </summary>
        [SerializeField] [Range(1, 10)] private int maxDigits = 2;

        [SerializeField] [Range(0, 2)] private float size = 1;

        [SerializeField] [Range(-10, 10)] private float spacing = 0.5f;

        [SerializeField] private HorizontalAlignment alignment = HorizontalAlignment.Center;

        [SerializeField] private Color color = Color.white;

        private float _charWidth;

        /// <summary>
        ///     设置目标数字（自动更新显示）
        /// </summary>
        public string Number
        {
            get => number;
            set
            {
                // A value longer than maxDigits keeps its start: with maxDigits 3, "4096" is shown
                // as "409".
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
            // Skipped on an inactive object, leaving no slots, so UpdateDisplay shows nothing
            // until this runs while active. Otherwise every child Image object is cleared first,
            // so repeated calls do not stack up slots.
            if (!gameObject.activeInHierarchy) return;

            // 清理现有对象
            foreach (var sr in GetComponentsInChildren<Image>(true))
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
                // Adding an Image gives the new object a RectTransform. Its scale was already set
                // from size.
                var sr = obj.AddComponent<Image>();
                _precreatedRenderers.Add(sr);
            }
        }

        /// <summary>
        ///     计算字符宽度（使用最宽字符作为基准）
        /// </summary>
        private void CalculateCharWidth()
        {
            if (numberSprites is not { Length: > 0 } || numberSprites[0] is null) return;
            // Uses the first sprite's world bounds and size as every digit's width; the name lookup
            // keeps the first sprite for each leading character.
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

            // Each gap is spacing * size * 0.1. For example, 2 characters of width 40 with spacing
            // 0.5 and size 1 give 80 + 0.05 = 80.05.
            var validLength = Mathf.Min(number.Length, maxDigits);
            // 计算总宽度
            var totalWidth = validLength * _charWidth + (validLength - 1) * spacing * size * 0.1f;
            var startPos = CalculateStartPosition(totalWidth);

            // 激活并定位对象
            for (var i = 0; i < validLength; i++)
            {
                if (i >= _precreatedRenderers.Count) break;
                // A character with no sprite leaves its slot empty.
                if (!_numberDict.TryGetValue(number[i], out var sp)) continue;

                // Slot i sits i * (width + gap) after the start position. No sorting order is set,
                // so draw order follows the order of the children.
                var target = _precreatedRenderers[i].gameObject;
                var sr = _precreatedRenderers[i];
                // 设置位置
                target.transform.localPosition = startPos + new Vector3(i * (_charWidth + spacing * size * 0.1f), 0, 0);
                sr.sprite = sp;
                sr.color = color;
                target.SetActive(true);
            }
        }

        /// <summary>
        ///     计算起始位置（考虑对齐）
        /// </summary>
        private Vector3 CalculateStartPosition(float totalWidth)
        {
            // The start is the first character's centre. Left puts the row's left edge at 0, Right
            // puts its right edge at 0, and Center splits the row around 0. For example, total
            // 80.05 and width 40 give -20.025 for Center and -60.05 for Right.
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
