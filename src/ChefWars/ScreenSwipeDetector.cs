using System;
using UnityEngine;

namespace ChefWars
{
    /// <summary>
    /// Reports horizontal swipes of the first finger. The direction is +1 for a swipe to the
    /// right and -1 for a swipe to the left; a move that is short or mostly vertical is no swipe.
    /// </summary>
    public class ScreenSwipeDetector : MonoBehaviour
    {
        public event Action<int> onSwipedHorizontally;

        /// <summary>
        /// In screen pixels.
        /// </summary>
        private const float minSwipeDistance = 100f;

        private Vector2 _positionStartedTouch;
        private bool _isTouchDown;

        void Update()
        {
            if (Input.touchCount <= 0)
            {
                return;
            }

            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                _isTouchDown = true;
                _positionStartedTouch = touch.position;
            }
            else if (touch.phase == TouchPhase.Ended && _isTouchDown)
            {
                _isTouchDown = false;

                float distanceX = touch.position.x - _positionStartedTouch.x;
                float distanceY = touch.position.y - _positionStartedTouch.y;
                if (Math.Abs(distanceX) < minSwipeDistance || Math.Abs(distanceX) <= Math.Abs(distanceY))
                {
                    return;
                }

                if (onSwipedHorizontally != null)
                {
                    onSwipedHorizontally(distanceX > 0 ? 1 : -1);
                }
            }
        }
    }
}
