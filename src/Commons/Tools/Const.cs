/*
 * Shared game constants: level cap, hand and board limits, blocking range, the text prompts shown
 * on cells, a drag-cancel threshold and reusable coroutine waits.
 */
using UnityEngine;

namespace Commons.Tools {
    public static class Const {
        public const bool IsDebug = true;

        public const int CharMaxLevel = 18;
        public const int MaxHandCard = 16;
        public const int MaxRows = 6; // 最大行数
        public const int MaxCols = 12; // 最大列数

        public const float CharBlockedRange = 2.5f;
        
        // 提示文字
        public const string SetCharacterOnCellTips = "点击格子使角色进入";
        public const string RemoveCharacterOnCellTips = "点击格子使角色回家";
        

        // 取消移动的距离
        public static readonly float CancelActionMoveDistanceSqr = Screen.width * 0.02f * (Screen.width * 0.02f);

        public static readonly WaitForSeconds Wait01Sec = new(0.1f);
        public static readonly WaitForSeconds Wait02Sec = new(0.2f);
    }
}
