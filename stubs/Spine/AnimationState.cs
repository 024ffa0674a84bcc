// Stand-in for the Spine runtime's Spine.AnimationState, TrackEntry, Animation and Skeleton: keeps
// which animation plays on each track; nothing is animated or drawn.
using System.Collections.Generic;

namespace Spine
{
    public class Animation
    {
        private readonly string _name;

        public Animation(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
        }
    }

    public class TrackEntry
    {
        private readonly Animation _animation;

        public TrackEntry(Animation animation)
        {
            _animation = animation;
        }

        public Animation Animation
        {
            get { return _animation; }
        }
    }

    public class AnimationState
    {
        private readonly Dictionary<int, TrackEntry> _tracks = new Dictionary<int, TrackEntry>();

        /// <summary>
        /// Makes the named animation the current one on the track. The skeleton data is blank, so
        /// any name is taken.
        /// </summary>
        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            TrackEntry entry = new TrackEntry(new Animation(animationName));
            _tracks[trackIndex] = entry;
            return entry;
        }

        /// <summary>
        /// The entry playing on the track, or null.
        /// </summary>
        public TrackEntry GetCurrent(int trackIndex)
        {
            TrackEntry entry;
            _tracks.TryGetValue(trackIndex, out entry);
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            _tracks.Remove(trackIndex);
        }
    }

    public class Skeleton
    {
        private bool _flipX;
        private float _a = 1f;

        public bool FlipX
        {
            get { return _flipX; }
            set { _flipX = value; }
        }

        /// <summary>
        /// The alpha the whole skeleton is tinted with (1 opaque, 0 invisible).
        /// </summary>
        public float A
        {
            get { return _a; }
            set { _a = value; }
        }
    }
}
