/*
 * Holds the scene's shared references (data assets, canvases, camera, popups, prefabs) and the
 * static flags for the game's state, and is reached through a static instance set in Awake. Awake
 * resets the flags and prepares shared data; Start subscribes to global events and OnDestroy
 * removes the same handlers. Selecting a hand card or turning on the remove-character button hides
 * the ally and enemy pools, blocks character clicks and fades in a tip; deselecting, turning the
 * button off or dropping a card undoes this. Static helpers pause, resume or reload the game, move
 * the camera within a fixed X range and map a row to a defense-line X.
 */
using System;
using Commons;
using Commons.CustomComponent;
using Commons.Sounds;
using Commons.Tools;
using Core;
using Core.ToolKits;
using Core.UI;
using Characters;
using Characters.Common;
using DamageNumbersPro;
using DG.Tweening;
using Items.Cards;
using Manager.Scenes;
using UI.Menu;
using UI.Popups;
using UI.Counter;
using UnityEngine;
using UnityEngine.UI;

namespace Manager
{
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake; the static helpers below read it, so they need Awake to have run
        /// first.
        /// </summary>
        public static GameManager Instance { get; private set; }

        public MaterialsData materialsDataSO;
        public AnimationCurveData curveDataSO;
        public AllyDataList allyDataSO;
        public EnemyDataList enemyDataSO;

        [SerializeField] private CanvasGroup tips;
        public Canvas uiCanvas;
        public Canvas sceneCanvas;
        public Canvas topUICanvas;
        public Canvas topSceneCanvas;
        public Camera mainCamera;

        public RectTransform markCardsParent;
        public EquipDetailPopup equipDetailPopup;
        public BuffCardDetailPopup buffCardDetailPopup;
        public InventoryPopup inventoryPopup;
        public BuffCardPopup buffCardPopup;
        public BreadCounterPopup breadCounterPopup;

        public ShapeImage baseCardNoMask;
        public Equipment equipmentBasePrefab;
        public Items.BuffCards.BuffCard buffCardBasePrefab;

        public DamageText damageNumber;
        public AssetChangeText assetChangeText;

        /// <summary>
        /// Cleared in Awake, RestartGame and ReturnToHome, and set true by GameScene's start
        /// button; the hand-card and remove-button handlers ignore events while it is false.
        /// </summary>
        public static bool IsStartGame = false;
        public static bool TouchSupported = false;
        public static bool IsPaused = false;
        /// <summary>
        /// On while the remove-character button is on: a click on an ally's cell sends it home.
        /// </summary>
        public static bool IsRemovingCharacter = false;

        private DG.Tweening.Tweener _fadeTweener;
        /// <summary>
        /// Static so that every MainCameraMove call, and OnMapDrag, acts on the one running camera
        /// tween.
        /// </summary>
        private static DG.Tweening.Tween _cameraMoveTween;

        public static readonly Vector2 AllySpawnPosition = new Vector2(-15.2f, -0.25f);
        public static readonly Vector2 HouseDoorPosition = new Vector2(-12.7f, -0.25f);
        
        /// <summary>
        /// Camera X bounds used by MainCameraMove, both for clamping the target and for refusing to
        /// move from outside them.
        /// </summary>
        private const float PosXMax = 13.0f;
        private const float PosXMin = -13.0f;

        private TMPro.TextMeshProUGUI _tipsText;

        #region Awake & Start

        private void Awake()
        {
            Instance = this;
            // The tips group must have a TextMeshProUGUI child; it is cached here for ShowTips.
            _tipsText = tips.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            IsStartGame = false;
            IsRemovingCharacter = false;

            // The cast keeps only the low 32 bits of the clock ticks, which still gives a seed
            // that differs between runs.
            UnityEngine.Random.InitState((int)DateTime.Now.Ticks);
            TouchSupported = Input.touchSupported;
            materialsDataSO.Initialize();
            AssetChangeText.InitializePool(assetChangeText);
        }

        private void Start()
        {
            // Handlers are added in Start and removed in OnDestroy, so the static events drop this
            // object when it is destroyed.
            GlobalEvents.OnClickHandCard += OnClickHandCard;
            GlobalEvents.OnRemoveCharButtonChanged += OnRemoveCharButtonChanged;
            GlobalEvents.OnCardDropped += OnCardDropped;
            GlobalEvents.OnMapDrag += OnMapDrag;
        }
        
        private void OnDestroy()
        {
            GlobalEvents.OnClickHandCard -= OnClickHandCard;
            GlobalEvents.OnRemoveCharButtonChanged -= OnRemoveCharButtonChanged;
            GlobalEvents.OnCardDropped -= OnCardDropped;
            GlobalEvents.OnMapDrag -= OnMapDrag;
        }

        #endregion

        #region Events

        private void OnClickHandCard(Card card, bool isSelect)
        {
            if (!IsStartGame)
            {
                return;
            }

            if (isSelect)
                HideCharacterAndShowCellCard(true, Const.SetCharacterOnCellTips);
            else
                HideCharacterAndShowCellCard(false);
        }

        /// <summary>
        /// The remove-character button: turns sending characters home on or off.
        /// </summary>
        public void SwitchRemoveCharacter()
        {
            // The broadcast also reaches OnRemoveCharButtonChanged below, which is what hides the
            // units and shows or hides the tip.
            IsRemovingCharacter = !IsRemovingCharacter;
            GlobalEvents.NotifyOnRemoveCharButtonChanged(IsRemovingCharacter);
        }

        private void OnRemoveCharButtonChanged(bool isActive)
        {
            if (!IsStartGame)
            {
                return;
            }

            if (isActive)
                HideCharacterAndShowCellCard(true, Const.RemoveCharacterOnCellTips);
            else
                HideCharacterAndShowCellCard(false);
        }

        private void OnCardDropped(Card card)
        {
            // Runs even before the game starts, so a drop always restores units, clicks and the
            // tip.
            HideCharacterAndShowCellCard(false);
        }

        #endregion

        #region UI Setting

        /// <summary>
        /// scale 设置为1正常缩放，大于1角色变大，小于1角色变小
        /// </summary>
        public void UIScale(float scale)
        {
            // The reference resolution is divided by scale: scale 2 gives 960x540, so the UI is
            // laid out against half the size and appears twice as large.
            uiCanvas.GetComponent<CanvasScaler>().referenceResolution = new Vector2(1920f * (1f / scale), 1080f * (1f / scale));
        }

        #endregion

        #region Game State

        public static void PauseGame()
        {
            SoundManager.Instance.PauseAllSound();
            // With timeScale at 0, anything driven by Time.deltaTime, such as the spawn timers in
            // EnemySpawnManager, stops advancing.
            Time.timeScale = 0;
            IsPaused = true;
        }

        public static void ResumeGame()
        {
            SoundManager.Instance.UnPauseAllSound();
            Time.timeScale = 1;
            IsPaused = false;
        }

        public static void RestartGame()
        {
            IsStartGame = false;
            SoundManager.Instance.StopAllSound();

            SceneManager.Instance.LoadSceneWithFade("GameScene");
            // Broadcasting false turns off spawning in EnemySpawnManager while the fade and load
            // run.
            GlobalEvents.NotifyOnGameStateChanged(false);
        }

        public static void ReturnToHome()
        {
            IsStartGame = false;
            SoundManager.Instance.StopAllSound();

            SceneManager.Instance.LoadSceneWithFade("HomeScene");
            GlobalEvents.NotifyOnGameStateChanged(false);
        }

        public static DG.Tweening.Tween MainCameraMove(float targetX, float duration)
        {
            Transform cameraTransform = Instance.mainCamera.transform;
            float currentX = cameraTransform.position.x;
            // A camera already outside the bounds is left where it is, and the last stored tween
            // is returned without starting a new one.
            if (currentX > PosXMax || currentX < PosXMin)
            {
                return _cameraMoveTween;
            }

            //限制targetX在指定范围内
            if (targetX > PosXMax)
            {
                // For example, a target of 20 becomes 13 and a target of -20 becomes -13.
                targetX = PosXMax;
            }

            if (targetX < PosXMin)
            {
                targetX = PosXMin;
            }

            // The previous move is killed first so that two tweens never drive the camera's X at
            // once.
            _cameraMoveTween?.Kill();
            _cameraMoveTween = cameraTransform.DOMoveX(targetX, duration);
            return _cameraMoveTween;
        }

        private void OnMapDrag(MapDragType type)
        {
            if (type == MapDragType.StartDrag)
            {
                // Dragging the map stops any camera tween so the tween does not fight the drag.
                _cameraMoveTween?.Kill();
            }
        }

        #endregion

        #region Visual Effects

        private void HideCharacterAndShowCellCard(bool isHide, string tipsText = null)
        {
            if (isHide)
            {
                // A null tip still hides the units but leaves the tips panel as it was.
                if (tipsText != null)
                    ShowTips(tipsText);
            }
            else
                HideTips();

            // Character clicks are disabled for as long as the units are hidden, and re-enabled
            // when they are shown again.
            CharacterInteraction.IsCharacterClickEnabled = !isHide;
            PoolManager.Instance.HideParent(AllowHidePool.AllyUnits, isHide);
            PoolManager.Instance.HideParent(AllowHidePool.EnemyUnits, isHide);
        }

        private void ShowTips(string tipsText)
        {
            // The fade is skipped when the tip is already fully shown, so switching from one tip
            // to another only replaces the text.
            if (!Mathf.Approximately(tips.alpha, 1))
            {
                _fadeTweener?.Kill();
                _fadeTweener = tips.DOFade(1, 0.3f);
            }
            
            _tipsText.text = tipsText;
        }

        private void HideTips()
        {
            _fadeTweener?.Kill();
            // Hiding always restarts the fade to 0, even when the tip is already hidden.
            _fadeTweener = tips.DOFade(0, 0.3f);
        }

        #endregion

        #region Tools

        /// <summary>
        /// Rows 0 to 5 map to fixed X positions, for example row 3 gives 12.1; any other row throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static float GetDefenseLinePositionX(int row)
        {
            return row switch
            {
                0 => 10.0f,
                1 => 10.6f,
                2 => 11.2f,
                3 => 12.1f,
                4 => 12.7f,
                5 => 13.3f,
                _ => throw new ArgumentOutOfRangeException(nameof(row), row, null)
            };
        }

        #endregion
    }
}
