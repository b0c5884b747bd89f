/*
 * Holds shared color constants that are built once and reused across the code.
 */
using UnityEngine;

namespace Commons.Tools {
    // 颜色扩展类，代码中使用的颜色都可以来这
    public static class MyColor {
        // 灰色
        public static readonly Color GrayColor = new(0.5f, 0.5f, 0.5f, 1f);
        
        /// <summary>
        /// This is white with zero alpha, and the next one is white at 0.3 alpha.
        /// </summary>
        public static readonly Color TransparentColor = new Color(1f, 1f, 1f, 0f);
        
        public static readonly Color TransparentColor03 = new Color(1f, 1f, 1f, 0.3f);

        public static readonly Color Gray07Color = new Color(0.7f, 0.7f, 0.7f, 1);
        
        // 不可用的颜色
        public static readonly Color DisableColor = new Color(0.5f, 0.5f, 0.5f, 0.8f);

    }
}
