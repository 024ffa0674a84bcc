/*
 * Looks up sound clips assigned in preloadedSfx by clip name and remembers each found clip in a
 * dictionary keyed by that name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace ChefWars {
    public class SfxManager : MonoBehaviour
    {
        public AudioClip[] preloadedSfx;
        Dictionary<string, AudioClip> _preloadedSfxDict = new Dictionary<string, AudioClip>();

        /// <summary>
        /// The result comes from scanning preloadedSfx. The first clip whose name equals sfxId is
        /// added to the cache if not yet present, then returned. Returns null when no clip matches.
        /// </summary>
        public AudioClip GetPreloadedSfx(string sfxId)
        {
            AudioClip toReturn = null;
            if (_preloadedSfxDict.ContainsKey(sfxId))
            {
                toReturn = _preloadedSfxDict[sfxId];
            }
            foreach (var sfx in preloadedSfx)
            {
                if (sfx.name == sfxId)
                {
                    if (!_preloadedSfxDict.ContainsKey(sfxId))
                    {
                        _preloadedSfxDict.Add(sfxId, sfx);
                    }
                    return sfx;
                }
            }
            return null;
        }

        // Use this for initialization
        void Start () {
            // The cache is also made with the component, so GetPreloadedSfx called before Start
            // finds an empty one.
            _preloadedSfxDict = new Dictionary<string, AudioClip>();
        }
    }
};
