/*
 * Drives the title screen: it can show a statement popup first, then plays the intro music and
 * animates the scaled scene in. Pressing the start button zooms into the scene and loads
 * GameScene. A static flag chooses between a plain fade-in on the first entry of the session and a
 * zoom-out from the same pose the start button zooms into, so returning here reverses the exit
 * transition. _isStart is shared by the click handler and the delayed voice line, so the voice
 * does not play once the game has started.
 */
using Commons.Sounds;
using Core.ToolKits;
using DG.Tweening;
using Spine.Unity;
using UI.Popups;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Manager.Scenes
{
    public class HomeScene : MonoBehaviour
    {
        [SerializeField] private Canvas mainCanvas;
        [SerializeField] private GameStatementPopup gameStatementPopup;
        [SerializeField] private Button startButton;
        [SerializeField] private Image screenWallpaper;
        [SerializeField] private Image screenLogo;
        [SerializeField] private RectTransform scaledScene;
        [SerializeField] private SkeletonGraphic characters;

        private EventTrigger _buttonEventTrigger;
        private TMPro.TextMeshProUGUI _startButtonText;
        private CanvasGroup _startBtnCanvasGroup;
        private CanvasGroup _scaledSceneCanvasGroup;
        private Sequence _startButtonAnimationSequence;

        /// <summary>
        /// Static, so it survives reloads of this scene for the rest of the app session, and only
        /// the first Load does the fade-in.
        /// </summary>
        private static bool _isFirstLoad = true;

        /// <summary>
        /// Zoomed-in pose of scaledScene: the start click animates toward it, and later Loads
        /// animate back from it to the identity pose.
        /// </summary>
        private static readonly Vector2 MaxPosition = new Vector2(-4050f, 383f);
        private static readonly Vector2 MaxScale = new Vector2(14.5f, 14.5f);
        private static readonly Vector2 MinScale = new Vector2(1f, 1f);
        private static readonly Vector3 MaxRotation = new Vector3(0f, 0f, 13f);
        private const float FadeDuration = 0.8f;
        private const float AnimDuration = 1.5f;
        private bool _isStart;

        private void Awake()
        {
            _startBtnCanvasGroup = startButton.GetComponent<CanvasGroup>();
            _scaledSceneCanvasGroup = scaledScene.GetComponent<CanvasGroup>();
            _startButtonText = startButton.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            _buttonEventTrigger = startButton.GetComponent<EventTrigger>();
        }

        private void Start()
        {
            // While the StatementShowed preference is 0, Load waits for the popup's confirm button
            // instead of running at once.
            if (PlayerPrefs.GetInt("StatementShowed", 0) == 0)
            {
                var popup = Instantiate(gameStatementPopup, mainCanvas.transform).GetComponent<GameStatementPopup>();
                popup.OnConfirmButtonClick += Load;
            }
            else
            {
                Load();
            }
        }

        /// <summary>
        /// Load 剛進 App 的時候所載入的場景進行 UI 初始化
        /// 並包含了剛進 App 的聲光動畫效果
        /// </summary>
        private void Load()
        {
            // Reset so the delayed voice line and the click handler treat this as a screen that
            // has not started yet.
            _isStart = false;
            AddStartButtonEvent();
            StartButtonAnimation();
            SceneManager.Instance.LoadHomeSceneInitialPrefs();
            SoundManager.Instance.PlaySound(SoundName.Music_jiege_room, MixerType.Music, true);

            if (_isFirstLoad)
            {
                // Plays the greeting voice one second later, timed independently of timeScale, and
                // skips it if start was already pressed.
                DOVirtual.DelayedCall(1, () =>
                {
                    if (_isStart) return;
                    SoundManager.Instance.PlaySound(SoundName.Voice_RoomJiGeAWeiDialogue_0, MixerType.Voice, true);
                }, true);
                _isFirstLoad = false;

                scaledScene.SetLocalPositionAndRotation(Vector2.zero, Quaternion.Euler(new Vector3(0f, 0f, 0f)));
                scaledScene.localScale = MinScale;
                _startBtnCanvasGroup.SetCanvasActive(true);
                _startBtnCanvasGroup.alpha = 0f;
                _startBtnCanvasGroup.DOFade(1f, 0.75f);
                _scaledSceneCanvasGroup.SetCanvasActive(true);
                _scaledSceneCanvasGroup.alpha = 0f;
                // The characters start black and tint to white while the scene fades in, both over
                // 0.75 s.
                characters.color = Color.black;
                _scaledSceneCanvasGroup.DOFade(1f, 0.75f);
                characters.DOColor(Color.white, 0.75f);
            }
            else
            {
                _scaledSceneCanvasGroup.SetCanvasActive(true);
                // Jumps to the zoomed-in pose first, then eases back to scale 1, no rotation and
                // the origin over 1.5 s. The wallpaper and button fade in only after the move
                // completes.
                scaledScene.localScale = MaxScale;
                scaledScene.SetLocalPositionAndRotation(MaxPosition, Quaternion.Euler(MaxRotation));
                _scaledSceneCanvasGroup.DOFade(1f, 0.75f);

                scaledScene.DOScale(MinScale, AnimDuration).SetEase(Ease.InOutCubic);
                scaledScene.DORotate(Vector3.zero, AnimDuration).SetEase(Ease.InOutCubic);
                scaledScene.DOLocalMove(Vector2.zero, AnimDuration).SetEase(Ease.InOutCubic).OnComplete(() =>
                {
                    screenWallpaper.DOFade(1f, 0.45f);
                    _startBtnCanvasGroup.SetCanvasActive(true);
                    _startBtnCanvasGroup.alpha = 0f;
                    _startBtnCanvasGroup.DOFade(1f, 0.45f);
                });
            }
        }

        /// <summary>
        /// 註冊按下開始按鈕的事件
        /// </summary>
        private void AddStartButtonEvent()
        {
            startButton.onClick.AddListener(OnStartButtonClick);

            var pointerDownEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
            // Holding the button freezes the blinking label at full opacity; releasing it restarts
            // the blink from its first step.
            pointerDownEntry.callback.AddListener(_ =>
            {
                if (_startButtonAnimationSequence == null) return;
                _startButtonAnimationSequence.Pause();
                _startButtonText.alpha = 1;
            });
            _buttonEventTrigger.triggers.Add(pointerDownEntry);

            var pointerUpEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
            pointerUpEntry.callback.AddListener(_ =>
            {
                if (_startButtonAnimationSequence == null) return;
                _startButtonAnimationSequence.Restart();
            });
            _buttonEventTrigger.triggers.Add(pointerUpEntry);
        }

        /// <summary>
        /// 按下開始按鈕後的動畫
        /// </summary>
        private void OnStartButtonClick()
        {
            // Ignores clicks after the first, so the zoom and the scene load start only once.
            if (_isStart) return;
            _isStart = true;
            // Music fades out over 2 s and the voice over the 1.5 s zoom.
            SoundManager.Instance.StopSound(MixerType.Music, 2f);
            SoundManager.Instance.StopSound(MixerType.Voice, AnimDuration);
            SoundManager.Instance.PlaySound(SoundName.SFX_ui_click_2, MixerType.SFX, true);
            SoundManager.Instance.PlaySound(SoundName.SFX_ui_enter_portal, MixerType.SFX, true);

            _startBtnCanvasGroup.DOFade(0f, 0.45f).OnComplete(() => _startBtnCanvasGroup.SetCanvasActive(false));
            screenWallpaper.DOFade(0f, 0.45f);
            // Zooms to 14.5x, turns 13 degrees and moves to (-4050, 383) over 1.5 s; GameScene
            // loads only when the move finishes.
            scaledScene.DOScale(MaxScale, AnimDuration);
            scaledScene.DORotate(MaxRotation, AnimDuration);
            scaledScene.DOLocalMove(MaxPosition, AnimDuration)
                .OnComplete(() => { SceneManager.Instance.LoadSceneWithFade("GameScene"); });
        }
        
        /// <summary>
        /// 開始按鈕的動畫
        /// </summary>
        private void StartButtonAnimation()
        {
            // Fades the label out and back in over 0.8 s each, a 1.6 s cycle that loops without
            // end in yoyo mode. The sequence is kept in a field so the pointer events can pause
            // and restart it.
            _startButtonAnimationSequence = DOTween.Sequence();
            _startButtonAnimationSequence.Append(_startButtonText.DOFade(0f, FadeDuration).SetEase(Ease.InSine));
            _startButtonAnimationSequence.Append(_startButtonText.DOFade(1f, FadeDuration).SetEase(Ease.InSine));
            _startButtonAnimationSequence.SetLoops(-1, LoopType.Yoyo);
        }
        
    }
}
