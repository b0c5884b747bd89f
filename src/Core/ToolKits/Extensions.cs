/*
 * Shows or hides a CanvasGroup without deactivating its GameObject: it sets alpha to 1 or 0 and
 * toggles raycast blocking and interactivity together.
 */
using System;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.EventSystems;
using Random = System.Random;
using Sequence = DG.Tweening.Sequence;

namespace Core.ToolKits
{
    public static class Extensions
    {
        public static void SetCanvasActive(this CanvasGroup group, bool active)
        {
            group.alpha = active ? 1 : 0;
            group.blocksRaycasts = active;
            group.interactable = active;
        }
    }
}
