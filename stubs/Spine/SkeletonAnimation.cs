// Stand-in for spine-unity's Spine.Unity.SkeletonDataAsset, SkeletonAnimation and SkeletonGraphic:
// they keep the skeleton data and the animation set on them; nothing is animated or drawn.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
    }

    public class SkeletonAnimation : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public bool loop;

        [NonSerialized]
        private readonly Skeleton _skeleton = new Skeleton();
        [NonSerialized]
        private readonly Spine.AnimationState _state = new Spine.AnimationState();

        public Skeleton skeleton
        {
            get { return _skeleton; }
        }

        public Spine.AnimationState AnimationState
        {
            get { return _state; }
        }

        /// <summary>
        /// The animation playing on track 0. Setting a new name plays it there with the current
        /// loop setting; an empty name clears the track.
        /// </summary>
        public string AnimationName
        {
            get
            {
                TrackEntry entry = _state.GetCurrent(0);
                return entry == null ? null : entry.Animation.Name;
            }
            set
            {
                if (value == AnimationName)
                {
                    return;
                }

                if (string.IsNullOrEmpty(value))
                {
                    _state.ClearTrack(0);
                }
                else
                {
                    _state.SetAnimation(0, value, loop);
                }
            }
        }

        public static SkeletonAnimation AddToGameObject(GameObject gameObject, SkeletonDataAsset skeletonDataAsset)
        {
            SkeletonAnimation skeletonAnimation = gameObject.AddComponent<SkeletonAnimation>();
            skeletonAnimation.skeletonDataAsset = skeletonDataAsset;
            return skeletonAnimation;
        }
    }

    public class SkeletonGraphic : MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;

        [NonSerialized]
        private readonly Spine.AnimationState _state = new Spine.AnimationState();

        public Spine.AnimationState AnimationState
        {
            get { return _state; }
        }
    }
}
