/*
 * Runs the game scene's opening and combat start. On Start it loads the scene's initial settings,
 * pans the camera to X 4.2 over 2 seconds and then plays a timed series of UI shows and hides. The
 * start button pans the camera to X -6.21, plays a second series, starts music, marks the game as
 * started and broadcasts the start, which also turns on enemy spawning; it then gives the player a
 * random buff card and equipment. The back button returns to the home scene.
 */
using System;
using System.Collections;
using Commons.Sounds;
using UnityEngine;
using Core.UI;
using Core.ToolKits;
using Commons.Tools;
using DG.Tweening;
using Items.BuffCards;
using Items.Cards;
using UI.Popups;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Manager.Scenes
{
    public class GameScene : MonoBehaviour
    {
        [SerializeField] private Button combatStartButton;
        [SerializeField] private Button combatBackButton;
        
        [SerializeField] private UIAnimator[] cameraMoveEndUIAnimators;
        [SerializeField] private UIAnimator[] combatStartUIAnimators;

        private enum UIAction
        {
            Show,
            Hide,
        }

        /// <summary>
        /// One step of a UI sequence: wait for delay seconds, then show or hide the DynamicUI.
        /// </summary>
        [Serializable]
        private struct UIAnimator
        {
            public float delay;
            public UIAction action;
            public DynamicUI dynamicUI;
        }
        
        private void Start()
        {
            SceneManager.Instance.LoadGameSceneInitialPrefs();
            
            // Both buttons are made interactable here, and the start button's handler disables
            // them once combat begins.
            combatStartButton.interactable = true;
            combatBackButton.interactable = true;

            GameManager.MainCameraMove(targetX: 4.2f, duration: 2f).SetEase(Ease.InOutQuad).OnComplete(() =>
            {
                StartCoroutine(UIAnimationCoroutine(cameraMoveEndUIAnimators));
            });
            // Both buttons start hidden through their CanvasGroups.
            combatStartButton.GetComponent<CanvasGroup>().SetCanvasActive(false);
            combatBackButton.GetComponent<CanvasGroup>().SetCanvasActive(false);

            combatStartButton.onClick.AddListener(() =>
            {
                // Disabling both buttons keeps the handler from running a second time.
                combatStartButton.interactable = false;
                combatBackButton.interactable = false;
                
                CardHandPopup.Instance.FillEmptySlot();
                
                SoundManager.Instance.PlaySound(SoundName.Music_pvz_jntm, MixerType.Music, true);
                
                // The flag is set before the broadcast so that handlers checking IsStartGame
                // already see the game as started.
                GameManager.IsStartGame = true;
                GameManager.MainCameraMove(targetX: -6.21f, duration: 2f).SetEase(Ease.InOutQuad);
                StartCoroutine(UIAnimationCoroutine(combatStartUIAnimators));
                GlobalEvents.NotifyOnGameStateChanged(true);
                
                // 发放初始Buff卡
                BuffCard randomBuffCard = SpawnFactory.SpawnBuffCardByRandom();
                GameManager.Instance.buffCardPopup.AddBuffCard(randomBuffCard);
                Log.Warning("Add A Random Buff Card");
                
                // 发放所有装备（测试用）
                foreach (var equip in SpawnFactory.SpawnAllEquip())
                {
                    GameManager.Instance.inventoryPopup.AddEquip(equip);
                }
                Log.Warning("Add All Equipments");
            });

            combatBackButton.onClick.AddListener(GameManager.ReturnToHome);
        }

        private static IEnumerator UIAnimationCoroutine(UIAnimator[] uiArray)
        {
            foreach (var animator in uiArray)
            {
                // The delays run one after another, each counted from the previous step;
                // WaitForSeconds uses scaled time, so a paused game holds the sequence.
                yield return new WaitForSeconds(animator.delay);

                switch (animator.action)
                {
                    case UIAction.Show:
                        animator.dynamicUI.PopupShow(0);
                        break;
                    case UIAction.Hide:
                        animator.dynamicUI.PopupHide(0);
                        break;
                    default:
                        // An unknown action throws and ends the coroutine, so no later steps run.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
