/*
 * Samples a quadratic Bezier curve from three control transforms into curveResolution+1 points
 * once, in the constructor, then moves a transform along those points one segment at a time. Each
 * segment is lerped by elapsed time times moveSpeed over the segment's length, and the transform
 * is turned about Z to face the segment. It steps to the next segment once within 0.1 units of the
 * segment's end and stops at the last point.
 */
using UnityEngine;

namespace Core.Animation.Path
{
    public class BezierCurve
    {
        public Transform[] controlPoints; // 控制点数组，长度为3
        public int curveResolution = 20; // 曲线分辨率，即生成的点数
        public float moveSpeed = 2f; // 移动速度

        private Vector3[] _pathPoints; // 生成的曲线上的点
        private int _currentIndex = 0; // 当前移动到的曲线上点的索引
        private bool _isMoving = false; // 是否正在移动
        private float _startTime; // 开始移动的时间
        private float _currentJourneyLength; // 当前段的总长度

        /// <summary>
        /// The path is built in the constructor from the given control points, which must hold three
        /// transforms, and curveResolution must be at least 1; otherwise this throws.
        /// </summary>
        public BezierCurve(Transform[] controlPoints)
        {
            this.controlPoints = controlPoints;
            GenerateBezierPath(); // 生成贝塞尔曲线上的点
            _currentIndex = 0;
            _isMoving = true;
            _startTime = Time.time;
            // Sets timing and length for the first segment; moving the control transforms later
            // doesn't change the sampled path.
            _currentJourneyLength = Vector3.Distance(_pathPoints[0], _pathPoints[1]);
        }

        /// <summary>
        /// 计算贝塞尔曲线上的点
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        private Vector3 CalculateBezierPoint(float t)
        {
            return Mathf.Pow(1 - t, 2) * controlPoints[0].position + 2 * (1 - t) * t * controlPoints[1].position +
                   Mathf.Pow(t, 2) * controlPoints[2].position;
        }

        /// <summary>
        /// 生成贝塞尔曲线上的点
        /// </summary>
        private void GenerateBezierPath()
        {
            _pathPoints = new Vector3[curveResolution + 1];
            for (var i = 0; i <= curveResolution; i++)
            {
                // t runs from 0 to 1 in curveResolution steps; at resolution 20, i = 10 gives t =
                // 0.5 and the point 0.25 P0 + 0.5 P1 + 0.25 P2.
                var t = (float)i / curveResolution;
                _pathPoints[i] = Mathf.Pow(1 - t, 2) * controlPoints[0].position +
                                 2 * (1 - t) * t * controlPoints[1].position + Mathf.Pow(t, 2) * controlPoints[2].position;
            }
        }

        /// <summary>
        /// 沿着贝塞尔曲线移动物体
        /// </summary>
        private void MoveAlongPath(Transform transform)
        {
            if (!_isMoving || _currentIndex >= _pathPoints.Length - 1) return;

            // 使用线性插值在两个点之间平滑移动
            var elapsedTime = Time.time - _startTime;
            // Example: a 0.5 unit segment at speed 2 reaches fraction 1 after 0.25 s; Lerp clamps
            // anything beyond 1, so the transform lands on the end point and passes the 0.1 check.
            var fractionOfJourney = elapsedTime * moveSpeed / _currentJourneyLength;

            transform.position = Vector3.Lerp(_pathPoints[_currentIndex], _pathPoints[_currentIndex + 1],
                fractionOfJourney);

            // 计算旋转角度
            var direction = _pathPoints[_currentIndex + 1] - _pathPoints[_currentIndex];
            if (direction != Vector3.zero)
            {
                // Only x and y set the heading, so direction (1,1) gives 45° about the Z axis.
                var angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
            }

            // 检查是否到达下一个点
            if (!(Vector3.Distance(transform.position, _pathPoints[_currentIndex + 1]) <= 0.1f)) return;
            _currentIndex++;
            // 检查是否到达曲线末端
            if (_currentIndex >= _pathPoints.Length - 1)
            {
                _isMoving = false;
                return;
            }

            // 重置时间和距离以开始下一段的移动
            _startTime = Time.time;
            _currentJourneyLength =
                Vector3.Distance(_pathPoints[_currentIndex], _pathPoints[_currentIndex + 1]);
        }
    }
}
