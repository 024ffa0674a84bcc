/*
 * Tracks one touch gesture across all fingers: the first touch to begin while no gesture is open
 * starts it and fires onFirstTouchPressed, and the next touch to end, on any finger, closes it,
 * records duration and distance, and fires onRemainingTouchReleased.
 */
using System;
using UnityEngine;

namespace Wellador
{
    public class InputManager : MonoBehaviour
    {
        public event Action onFirstTouchPressed;
        public event Action onRemainingTouchReleased;

        /// <summary>
        /// Seconds between opening and closing the last gesture, measured with
        /// Time.realtimeSinceStartup so time scaling has no effect.
        /// </summary>
        public float durationOfLastTouch
        {
            get { return _durationOfLastTouch; }
        }

        /// <summary>
        /// Screen distance in pixels from where the opening touch began to where the closing touch
        /// ended; with two fingers these can be different touches. Example: began at (100,100),
        /// ended at (130,140) gives 50.
        /// </summary>
        public float distanceOfLastTouch
        {
            get { return _distanceOfLastTouch; }
        }

        private Vector2 _positionStartedTouch;
        private float _distanceOfLastTouch;

        private float _timeStartedTouch;
        private float _durationOfLastTouch;
        /// <summary>
        /// Starts false, so the first Began after start opens a gesture and is measured.
        /// </summary>
        private bool _isTouchDown = false;

        void Update()
        {
            // Each touch is checked for both phases, though a touch has only one phase per frame;
            // when several touches begin in one frame, only the first reaches an open gesture.
            for (int i = 0; i < Input.touchCount; ++i)
            {
                if (Input.GetTouch(i).phase == TouchPhase.Began)
                {
                    OnPressed(Input.GetTouch(i).position);
                }

                if (Input.GetTouch(i).phase == TouchPhase.Ended)
                {
                    OnReleased(Input.GetTouch(i).position);
                }
            }
        }

        private void OnPressed(Vector2 touchPosition)
        {
            // Extra touches that begin while a gesture is open are ignored and change neither the
            // start time nor the start position.
            if (!_isTouchDown)
            {
                _isTouchDown = true;
                _timeStartedTouch = Time.realtimeSinceStartup;
                _positionStartedTouch = touchPosition;

                if (onFirstTouchPressed != null)
                {
                    onFirstTouchPressed();
                }
            }
        }

        private void OnReleased(Vector2 releasePosition)
        {
            // An end with no open gesture, such as a finger lifted after the gesture already
            // closed, is ignored.
            if (_isTouchDown)
            {
                _isTouchDown = false;
                _durationOfLastTouch = Time.realtimeSinceStartup - _timeStartedTouch;
                _distanceOfLastTouch = Vector2.Distance(releasePosition, _positionStartedTouch);
                
                if (onRemainingTouchReleased != null)
                {
                    onRemainingTouchReleased();
                }
            }
        }
    }
}
