/*
 * Pans and zooms the main camera over the map from touch or mouse input, polled each frame once
 * the game has started. A press that is not over UI records the pointer and camera positions. Each
 * drag step then tweens the camera toward the start position plus the pointer's world-space
 * offset, and release raises an end-drag event. Pinch and scroll wheel change the orthographic
 * size between 2 and 10, after which RecalculateBoundaries resets the allowed camera range to suit
 * the new view. The squared drag distance is kept in static state so other code can tell a pan
 * from a click through IsMapMoved.
 */
using Commons.Tools;
using Core.ToolKits;
using Core.UI;
using DG.Tweening;
using Manager;
using UnityEngine;

namespace UI
{
    public class MapDragger : MonoBehaviour
    {
        /// <summary>
        /// When set, Update returns before reading any input, halting both pan and zoom.
        /// </summary>
        public static bool IsDisableDragAndZoom = false;

        /// <summary>
        /// Squared screen-pixel distance from the press point. It is reset to 0 on each press and
        /// overwritten on each drag step, but not reset on release, so IsMapMoved still reports the
        /// finished gesture while a cell handles its pointer-up.
        /// </summary>
        private static float MoveDistanceSqr { get; set; }
        public static bool IsMapMoved => MoveDistanceSqr > Const.CancelActionMoveDistanceSqr;

        private static Vector2 _mouseScreenPosBeforeDrag;
        private static Vector3 _cameraWorldPosBeforeDrag;
        private static Camera _camera;
        private static Tweener _tweener;
        private static Vector3 _cameraPosition;
        /// <summary>
        /// Both finger positions from the previous pinch frame, used to measure how much the spread
        /// changed.
        /// </summary>
        private readonly Vector2[] _lastTouchPositions = new Vector2[2];

        private BoxCollider2D _mapBoxCollider;
        private static float _maxCameraX;
        private static float _minCameraX;
        private static float _maxCameraY;
        private static float _minCameraY;
        private static float _mapWidth;
        private static float _mapHeight;

        private const float ZoomSpeed = 2f;
        private const float MinOrthographicSize = 2f;
        private const float MaxOrthographicSize = 10f;

        private bool _isDraggingWithTouch;
        private bool _isDragEnable;

        private void Awake()
        {
            // GameManager.Instance must already exist with its camera set when this Awake runs.
            _camera = GameManager.Instance.mainCamera;
            _mapBoxCollider = GetComponent<BoxCollider2D>();
            // Map size in world units, the collider size times its world scale;
            // RecalculateBoundaries uses half of each.
            _mapWidth = _mapBoxCollider.size.x *_mapBoxCollider.transform.lossyScale.x;
            _mapHeight = _mapBoxCollider.size.y * _mapBoxCollider.transform.lossyScale.y;
            RecalculateBoundaries();
        }

        private void Update()
        {
            if(!GameManager.IsStartGame || IsDisableDragAndZoom) return;

            if (Input.touchCount > 0)
            {
                // With two fingers the pinch is handled and the first finger also keeps panning;
                // three or more touches are ignored.
                switch (Input.touchCount)
                {
                    case 1:
                        HandleSingleTouch();
                        break;
                    case 2:
                        HandlePinchZoom();
                        HandleSingleTouch();
                        break;
                }
            }
            else
            {
                HandleMouseInput();
                HandleMouseWheel();
            }
        }

        private void HandleSingleTouch()
        {
            var touch = Input.GetTouch(0);
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    MoveDistanceSqr = 0;
                    // A press on UI still resets the moved distance but starts no drag, so the
                    // later Moved and Ended phases are ignored.
                    if (UIRaycastDetector.IsPointerOverUI())
                    {
                        _isDraggingWithTouch = false;
                        break;
                    }
                    HandleBeginDrag(touch.position);
                    _isDraggingWithTouch = true;
                    break;

                case TouchPhase.Moved:
                    if (_isDraggingWithTouch) HandleDrag(touch.position);
                    break;

                case TouchPhase.Ended:
                    if (_isDraggingWithTouch) HandleEndDrag();
                    break;

                case TouchPhase.Canceled:
                    _isDraggingWithTouch = false;
                    break;
            }
        }

        private void HandlePinchZoom()
        {
            var touch0 = Input.GetTouch(0);
            var touch1 = Input.GetTouch(1);

            // When the second finger lands, only the positions are stored, so the first pinch
            // frame measures from real positions.
            if (touch1.phase == TouchPhase.Began)
            {
                _lastTouchPositions[0] = touch0.position;
                _lastTouchPositions[1] = touch1.position;
                return;
            }

            float currentDistance = Vector2.Distance(touch0.position, touch1.position);
            float previousDistance = Vector2.Distance(_lastTouchPositions[0], _lastTouchPositions[1]);
            // Fingers moving apart give a negative delta and zoom in. Spreading by 100 px gives
            // -0.15, which HandleZoom doubles to -0.3 of orthographic size.
            float zoomDelta = (previousDistance - currentDistance) * 0.0015f;

            HandleZoom(zoomDelta);

            _lastTouchPositions[0] = touch0.position;
            _lastTouchPositions[1] = touch1.position;
        }

        private void HandleMouseInput()
        {
            if (Input.GetMouseButtonDown(0))
            {
                MoveDistanceSqr = 0;
                if (UIRaycastDetector.IsPointerOverUI())
                {
                    _isDragEnable = false;
                    return;
                }
                _isDragEnable = true;
                HandleBeginDrag(Input.mousePosition);
            }
            else if (Input.GetMouseButton(0))
            {
                if(!_isDragEnable) return;
                HandleDrag(Input.mousePosition);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                if (!_isDragEnable) return;
                HandleEndDrag();
            }
        }

        private void HandleMouseWheel()
        {
            float scrollWheelInput = Input.GetAxis("Mouse ScrollWheel");
            if (scrollWheelInput != 0)
            {
                if(UIRaycastDetector.IsPointerOverUI(true))return;
                // Wheel up is positive and is negated here, so it shrinks the orthographic size
                // and zooms in.
                HandleZoom(-scrollWheelInput);
            }
        }

        private void HandleZoom(float zoomDelta)
        {
            float newOrthographicSize = _camera.orthographicSize + zoomDelta * ZoomSpeed;
            // For example, size 5 with delta -0.1 becomes 4.8; the result stays between 2 and 10.
            newOrthographicSize = Mathf.Clamp(newOrthographicSize, MinOrthographicSize, MaxOrthographicSize);

            // Calculate the zoom center (screen center)
            Vector3 screenCenter = new Vector3(Screen.width / 2f, Screen.height / 2f, _camera.nearClipPlane);
            Vector3 worldCenter = _camera.ScreenToWorldPoint(screenCenter);

            float oldOrthographicSize = _camera.orthographicSize;
            Vector3 oldCameraPosition = _camera.transform.position;

            _camera.orthographicSize = newOrthographicSize;
            // Bounds depend on the view size, so they are refreshed before the new position is
            // clamped.
            RecalculateBoundaries();

            Vector3 toCenter = worldCenter - oldCameraPosition;
            // Scales the camera-to-centre offset by the size ratio minus one. Going from 5 to 4.8
            // gives -0.04, which moves the camera 4% of that offset toward the centre.
            Vector3 newCameraPosition = oldCameraPosition - toCenter * (newOrthographicSize / oldOrthographicSize - 1);

            _camera.transform.position = new Vector3(
                Mathf.Clamp(newCameraPosition.x, _minCameraX, _maxCameraX),
                Mathf.Clamp(newCameraPosition.y, _minCameraY, _maxCameraY),
                -10f
            );
            GlobalEvents.NotifyOnMapZoom(newOrthographicSize);
        }

        private void HandleBeginDrag(Vector2 position)
        {
            _mouseScreenPosBeforeDrag = position;
            _cameraWorldPosBeforeDrag = _camera.transform.position;
            GlobalEvents.NotifyOnMapDrag(MapDragType.StartDrag);
        }

        private void HandleDrag(Vector2 currentPosition)
        {
            // Measured from the press point rather than the last frame, and reversed so the map
            // follows the pointer: moving right moves the camera left.
            Vector2 mouseScreenMovement = _mouseScreenPosBeforeDrag - currentPosition;
            Vector2 cameraWorldMovement = PositionConvert2D.ScreenUnitToWorldUnit(mouseScreenMovement);

            MoveDistanceSqr = mouseScreenMovement.sqrMagnitude;

            float clampX = Mathf.Clamp(_cameraWorldPosBeforeDrag.x + cameraWorldMovement.x, _minCameraX, _maxCameraX);
            // Vertical panning only works when zoomed in below size 4; otherwise y is pinned to 0.
            float clampY = _camera.orthographicSize < 4 ? Mathf.Clamp(_cameraWorldPosBeforeDrag.y + cameraWorldMovement.y, _minCameraY, _maxCameraY) : 0;

            _cameraPosition.Set(clampX, clampY, -10f);

            // Using the DOMove method of the Transform component
            if (_tweener == null || !_tweener.IsPlaying())
            {
                // A running tween is retargeted and restarted, so the camera eases toward the newest
                // position over 0.2 s; a finished one is killed and replaced.
                _tweener?.Kill();
                _tweener = _camera.transform.DOMove(_cameraPosition, 0.2f).SetAutoKill(false);
            }
            else
            {
                // Passing true restarts from the camera's current position, so retargeting does
                // not jump.
                _tweener.ChangeEndValue(_cameraPosition, true).Restart();
            }
        }

        private void HandleEndDrag()
        {
            // Only announces the end; any camera tween still playing runs to completion.
            GlobalEvents.NotifyOnMapDrag(MapDragType.EndDrag);
        }

        private static void RecalculateBoundaries()
        {
            // orthographicSize is half the view height, so cameraWidth is half the view width. At
            // 1920×1080 and size 5 it is about 8.89, and a 40-unit-wide map then gives a max x of
            // 20 - 8.89 = 11.11.
            float cameraAspectRatio = (float)_camera.pixelWidth / _camera.pixelHeight;
            float cameraWidth = _camera.orthographicSize * cameraAspectRatio;
            float cameraHeight = _camera.orthographicSize;

            _maxCameraX = _mapWidth / 2f - cameraWidth;
            // Bounds are symmetric about x 0 and y 0.
            _minCameraX = -_maxCameraX;

            _maxCameraY = _mapHeight / 2f - cameraHeight;
            _minCameraY = -_maxCameraY;
        }

        public static Vector3 ClampCameraPosition(Vector3 position)
        {
            // Refreshed first so the clamp matches the current zoom. The result is also written to
            // the shared _cameraPosition that HandleDrag uses.
            RecalculateBoundaries();

            float clampX = Mathf.Clamp(position.x, _minCameraX, _maxCameraX);
            float clampY = _camera.orthographicSize < 4 ? Mathf.Clamp(position.y, _minCameraY, _maxCameraY) : 0;
            _cameraPosition.Set(clampX, clampY, -10);

            return _cameraPosition;
        }

    }
}
