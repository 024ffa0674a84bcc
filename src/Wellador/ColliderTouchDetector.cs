using System;
using UnityEngine;

namespace Wellador
{
    /// <summary>
    /// Reports the collider a touch is released on. When the InputManager reports that the last
    /// touch was released, a ray from the main camera through the release point picks the collider.
    /// Setup must be called before Start, which starts listening.
    /// </summary>
    public class ColliderTouchDetector : MonoBehaviour
    {
        /// <summary>
        /// Raised with the transform of the collider hit. Every listener hears every release, so
        /// each compares the transform with its own.
        /// </summary>
        public event Action<Transform> onReleasedCollider;

        private InputManager _inputManager;

        public void Setup(InputManager inputManager)
        {
            _inputManager = inputManager;
        }

        protected virtual void Start()
        {
            if (_inputManager == null)
            {
                Debug.LogError("ColliderTouchDetector: No InputManager; call Setup before Start.");
                return;
            }

            _inputManager.onRemainingTouchReleased += OnRemainingTouchReleased;
        }

        protected virtual void OnDestroy()
        {
            if (_inputManager != null)
            {
                _inputManager.onRemainingTouchReleased -= OnRemainingTouchReleased;
            }
        }

        private void OnRemainingTouchReleased()
        {
            Camera mainCamera = Camera.main;
            if (mainCamera == null)
            {
                return;
            }

            // The InputManager reports the release while handling the touch that ended, so the
            // first ended touch is the released one.
            for (int i = 0; i < Input.touchCount; ++i)
            {
                Touch touch = Input.GetTouch(i);
                if (touch.phase == TouchPhase.Ended)
                {
                    Ray ray = mainCamera.ScreenPointToRay(new Vector3(touch.position.x, touch.position.y, 0f));
                    RaycastHit hit;
                    if (Physics.Raycast(ray, out hit) && onReleasedCollider != null)
                    {
                        onReleasedCollider(hit.transform);
                    }
                    return;
                }
            }
        }
    }
}
