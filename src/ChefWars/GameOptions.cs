using System;
using UnityEngine;

namespace ChefWars
{
    /// <summary>
    /// The player's settings, kept in the player's save. An empty selectedLanguage means none was
    /// chosen, so MainScene picks one from the device language.
    /// </summary>
    [Serializable]
    public class GameOptions
    {
        public bool areAdsDisabled;
        public bool isSoundOn = true;
        public string selectedLanguage = string.Empty;

        /// <summary>
        /// Called once the save is loaded; applies the sound choice to the game's audio source,
        /// which plays both the music and the sound effects: with the sound off it plays at volume
        /// 0.
        /// </summary>
        public void Initialize()
        {
            AudioSource audioSource = Game.GetComponent<AudioSource>();
            audioSource.volume = isSoundOn ? 1f : 0f;
        }
    }
}
