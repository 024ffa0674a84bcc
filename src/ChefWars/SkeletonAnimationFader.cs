using UnityEngine;
using Spine.Unity;

namespace ChefWars
{
    /// <summary>
    /// Fades the skeleton's alpha from one value to another over some seconds, e.g. the departing
    /// chef from 1 (opaque) to 0 (invisible). The SkeletonAnimation is looked up when the fade
    /// starts, as CharacterPosition.AssignChef adds it at runtime.
    /// </summary>
    public class SkeletonAnimationFader : MonoBehaviour
    {
        private SkeletonAnimation _skeletonAnimation;
        private float _from;
        private float _to;
        private float _duration;
        private float _elapsed;
        private bool _isFading;

        /// <summary>
        /// Starts at the from alpha at once; a duration of 0 or less jumps straight to the to alpha
        /// on the next frame.
        /// </summary>
        public void FadeTo(float from, float to, float duration)
        {
            _skeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
            _from = from;
            _to = to;
            _duration = duration;
            _elapsed = 0f;
            _isFading = true;

            SetAlpha(from);
        }

        void Update()
        {
            if (!_isFading)
            {
                return;
            }

            _elapsed += Time.deltaTime;
            float progress = _duration > 0f ? Mathf.Clamp01(_elapsed / _duration) : 1f;
            SetAlpha(_from + (_to - _from) * progress);

            if (progress >= 1f)
            {
                _isFading = false;
            }
        }

        private void SetAlpha(float alpha)
        {
            if (_skeletonAnimation == null)
            {
                return;
            }

            _skeletonAnimation.skeleton.A = alpha;
        }
    }
}
