/*
 * Moves a tile to a new local position along a curved path over AnimationDuration seconds, rising
 * or dipping and tilting most at the midpoint. AnimateShuffle may reparent the tile for the
 * flight, converting both endpoints so it does not jump. It then builds three time-keyed curves
 * for x, y and z rotation. Update advances the clock and samples the curves each frame.
 * EndAnimation restores the first recorded parent, clears the curves and invokes the finish
 * callback, which may chain another shuffle.
 */
using System;
using DG.Tweening;
using UnityEngine;
using Random = System.Random;

namespace Widgets
{
    internal class TileAnimation : MonoBehaviour
    {
        private float _animTime;
        private bool  _animRunning;

        private AnimationCurve _xCurve;
        private AnimationCurve _yCurve;
        private AnimationCurve _rCurve;
        /// <summary>
        /// Set only by the first reparenting shuffle, so chained shuffles still return the tile to
        /// its original parent.
        /// </summary>
        private Transform      _oldParent;
        private Action         _onFinish;

        public float AnimationDuration = 0.35f;

        /// <summary>
        /// MaxYShift and MaxZRotation return at least the minimum, so an inverted range such as max
        /// 20 and min 30 collapses to 30.
        /// </summary>
        public float _minYShift    = 30.0f;
        public float _maxYShift    = 50.0f;
        public float _minZRotation = 5.0f;
        public float _maxZRotation = 10.0f;

        public float MinYShift
        {
            get { return _minYShift; }
        }

        public float MaxYShift
        {
            get { return Math.Max(_maxYShift, _minYShift); }
        }

        public float MinZRotation
        {
            get { return _minZRotation; }
        }

        public float MaxZRotation
        {
            get { return Math.Max(_maxZRotation, _minZRotation); }
        }

        private AnimationCurve CreateCurve()
        {
            // ClampForever holds the first or last key value when the curve is sampled outside its
            // keyed time range.
            return new AnimationCurve {postWrapMode = WrapMode.ClampForever, preWrapMode = WrapMode.ClampForever};
        }

        private AnimationCurve CreateCurve(float[,] data)
        {
            AnimationCurve curve = CreateCurve();
            // Each row is {value, time}, while AddKey takes time first, hence the swapped indices;
            // GetUpperBound(0) is the last row index.
            for(int i = 0; i <= data.GetUpperBound(0); i++)
            {
                curve.AddKey(data[i, 1], data[i, 0]);
            }

            return curve;
        }

        private void PrepareAnimParams(Vector2 startPos, Vector2 endPos)
        {
            // Mathf.Sign gives +1 for rightward or zero movement and −1 for leftward, so the bump
            // and tilt flip direction with travel.
            float xSign         = Mathf.Sign(endPos.x - startPos.x);
            Random randomizer   = new Random();
            float  shiftOffset  = Mathf.Lerp(MinYShift, MaxYShift, (float)randomizer.NextDouble());
            float  rotateOffset = Mathf.Lerp(MinZRotation, MaxZRotation, (float)randomizer.NextDouble());

            float[,] xData = new float[,]
            {
                {startPos.x, 0},
                {endPos.x, AnimationDuration}
            };

            // Example: start y 0, end y 100, shift 40, moving right and duration 0.35 give a
            // middle key of 40 + 50 = 90 at t = 0.175.
            float[,] yData = new float[,]
            {
                {startPos.y, 0},
                {shiftOffset * xSign + 0.5f * (startPos.y + endPos.y), 0.5f * AnimationDuration},
                {endPos.y, AnimationDuration}
            };

            // Rotation is 0 degrees at both ends and peaks at ±rotateOffset halfway through.
            float[,] rData = new float[,]
            {
                {0, 0},
                {rotateOffset * xSign, 0.5f * AnimationDuration},
                {0, AnimationDuration}
            };

            _xCurve = CreateCurve(xData);
            _yCurve = CreateCurve(yData);
            _rCurve = CreateCurve(rData);
        }

        public void AnimateShuffle(Vector2 newPosition, Transform newParent, Action onFinish)
        {
            _onFinish = onFinish;

            // Starting from the current pose lets a shuffle that interrupts another begin from
            // wherever the tile is now.
            Vector2 startPos = transform.localPosition;

            if(newParent != null)
            {
                Transform currentParent = transform.parent;
                if(_oldParent == null)
                {
                    _oldParent = currentParent;
                }
                // newPosition is given in the current parent's space. Both points are mapped into
                // newParent's space before SetParent keeps the world pose, so the curves run in
                // the new local space.
                newPosition = newParent.InverseTransformPoint(currentParent.TransformPoint(newPosition));
                startPos = newParent.InverseTransformPoint(currentParent.TransformPoint(startPos));
                transform.SetParent(newParent, true);
            }

            PrepareAnimParams(startPos, newPosition);
            _animTime = 0.0f;
            _animRunning = true;

            // Sampling at time 0 right away puts the tile in its start pose on this frame.
            UpdatePosition();
        }
        
        private void UpdatePosition()
        {
            Vector2      position = new Vector2(_xCurve.Evaluate(_animTime), _yCurve.Evaluate(_animTime));
            Quaternion   rotation = Quaternion.Euler(0, 0, _rCurve.Evaluate(_animTime));

            transform.localRotation = rotation;
            transform.localPosition = position;
        }

        private void EndAnimation()
        {
            if(_animRunning)
            {
                if(_oldParent != null)
                {
                    transform.SetParent(_oldParent, true);
                    _oldParent = null;
                }

                _animRunning     = false;

                // The curves are cleared before the callback runs, so a callback that starts a new
                // shuffle keeps its new curves and callback.
                _xCurve     = null;
                _yCurve     = null;
                _rCurve     = null;
                OnShuffleFinished();
                // If the callback started a new shuffle, _animRunning is true again and its newly
                // stored callback must be kept.
                if(!_animRunning)
                {
                    _onFinish   = null;
                }
            }
        }

        private void Update()
        {
            if(_animRunning)
            {
                // The capped time lets the final frame land on the end keys and makes the equality
                // check below succeed.
                _animTime = FloatExtensions.Min(AnimationDuration, _animTime + Time.deltaTime);
                UpdatePosition();
                if(_animTime == AnimationDuration)
                {
                    EndAnimation();
                }
            }
        }

        private void OnShuffleFinished()
        {
            if(_onFinish != null)
            {
                _onFinish();
            }
        }
    }
}
