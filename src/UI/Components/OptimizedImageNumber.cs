/*
 * Shows an integer as a row of RawImage digits cut from one texture atlas. Start creates `digits`
 * child images spaced along x and caches each digit's horizontal UV offset; SetNumber then shows a
 * tenth-wide slice of the atlas per digit, reading the atlas as ten equal columns from 0 to 9.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Components
{
    public class OptimizedImageNumber : MonoBehaviour
    {
        [SerializeField] private Texture2D numberAtlas;
        [SerializeField] private int digits = 2;
        [SerializeField] private float spacing = 1f;

        private RawImage[] _digitImages;
        private Vector2[] _uvRects;

        private void Start()
        {
            InitializeDigits();
            CacheUVRects();
        }

        private void InitializeDigits()
        {
            _digitImages = new RawImage[digits];
            for (int i = 0; i < digits; i++)
            {
                // 創建數字位元物件
                GameObject digitObj = new GameObject("Digit");
                digitObj.transform.SetParent(transform, false);

                // 添加RawImage組件
                RawImage img = digitObj.AddComponent<RawImage>();
                img.texture = numberAtlas;
                img.uvRect = new Rect(0, 0, 0.1f, 1f); // 初始顯示"0"
                _digitImages[i] = img;

                // 設置位置
                RectTransform rt = digitObj.GetComponent<RectTransform>();
                rt.anchoredPosition = new Vector2(i * spacing, 0f);
            }
        }

        private void CacheUVRects()
        {
            _uvRects = new Vector2[10];
            for (int i = 0; i < 10; i++)
            {
                // Digit d starts at x = d * 0.1, so 7 maps to the slice from 0.7 to 0.8.
                _uvRects[i] = new Vector2(i * 0.1f, 0f);
            }
        }

        public void SetNumber(int number)
        {
            StartCoroutine(SetNumberAsync());
            return;

            IEnumerator SetNumberAsync()
            {
                // Unity runs Start before the next frame's updates, so after this one-frame wait
                // both arrays exist even if SetNumber is called right after the object is created.
                yield return null;

                // 7 with digits = 2 becomes "07". Longer numbers are not cut, and the loop reads
                // only the first digits characters, so 123 shows as 12.
                string numStr = number.ToString().PadLeft(digits, '0');

                for (int i = 0; i < digits; i++)
                {
                    int digit = int.Parse(numStr[i].ToString());
                    _digitImages[i].uvRect = new Rect(_uvRects[digit].x, 0, 0.1f, 1f);
                }
            }
        }
    }
}
