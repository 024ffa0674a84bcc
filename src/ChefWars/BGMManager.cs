using System;
using System.Collections.Generic;
using UnityEngine;
using RSG;
using Wellador;
using Debug = Wellador.Debug;

namespace ChefWars
{
    /// <summary>
    /// Plays the background music, a component on the Game object. The clips come from
    /// audio_bgm_bundle, which SceneSwitcher loads with the base scene until isSetup is true.
    /// </summary>
    public class BGMManager : MonoBehaviour
    {
        public static bool isSetup;

        private AudioClip[] _audioClips;
        private int _currentIndex = -1;
        private AudioClip _currentlyPlaying;

        /// <summary>
        /// The clip playing now, null before the first PlayNextBgm.
        /// </summary>
        public AudioClip currentlyPlaying
        {
            get { return _currentlyPlaying; }
        }

        /// <summary>
        /// Loads every clip in audio_bgm_bundle, once. Music is not needed to play, so a failed
        /// load is logged and the promise still resolves; isSetup stays false and the next call
        /// tries again.
        /// </summary>
        public IPromise LoadAudioClips()
        {
            Promise promise = new Promise();

            if (isSetup)
            {
                promise.Resolve();
                return promise;
            }

            AssetBundleManager assetManager = Game.GetComponent<AssetBundleManager>();
            AssetBundle bgmBundle = null;
            if (assetManager.loadedAssetBundles != null)
            {
                foreach (AssetBundle assetBundle in assetManager.loadedAssetBundles)
                {
                    if (assetBundle.name == BundleType.AUDIO_BGM_BUNDLE)
                    {
                        bgmBundle = assetBundle;
                    }
                }
            }

            if (bgmBundle == null)
            {
                Debug.LogError("BGMManager: " + BundleType.AUDIO_BGM_BUNDLE + " is not loaded.");
                promise.Resolve();
                return promise;
            }

            // Bundle asset names are paths such as "assets/audio/bgm_1.ogg"; the asset is fetched
            // by its bare name "bgm_1".
            List<string> clipNames = new List<string>();
            foreach (string assetName in bgmBundle.GetAllAssetNames())
            {
                string[] assetNameSplit = assetName.Split('/');
                clipNames.Add(assetNameSplit[assetNameSplit.Length - 1].Split('.')[0]);
            }

            // The clips are kept here, so the manager's cache is not used.
            assetManager.FetchAssets<AudioClip>(BundleType.AUDIO_BGM_BUNDLE, clipNames.ToArray(), false, true)
                .Then(clips =>
                {
                    _audioClips = clips;
                    isSetup = true;
                    DebugOverlay.Log("BGMManager: Loaded " + clips.Length + " music clips.");
                    promise.Resolve();
                })
                .Catch((Exception exception) =>
                {
                    Debug.LogError("BGMManager: Could not load the music. " + exception);
                    promise.Resolve();
                });

            return promise;
        }

        /// <summary>
        /// Plays the next loaded clip, on a loop, after the one playing now (the first clip on the
        /// first call). Does nothing when no clips are loaded. It plays on the game's audio
        /// source, which the sound option silences.
        /// </summary>
        public void PlayNextBgm()
        {
            if (_audioClips == null || _audioClips.Length <= 0)
            {
                Debug.LogWarning("BGMManager: No music clips loaded.");
                return;
            }

            _currentIndex = (_currentIndex + 1) % _audioClips.Length;
            _currentlyPlaying = _audioClips[_currentIndex];

            AudioSource audioSource = GetComponent<AudioSource>();
            audioSource.clip = _currentlyPlaying;
            audioSource.loop = true;
            audioSource.Play();

            DebugOverlay.Log("BGMManager: Playing " + _currentlyPlaying.name);
        }
    }
}
