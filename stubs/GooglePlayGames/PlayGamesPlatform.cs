// Stand-in for Google Play Games for Unity, sign-in part (GooglePlayGames.PlayGamesPlatform,
// GooglePlayGames.BasicApi.PlayGamesClientConfiguration): no network; the local player signs in.
// The saved-games part is in SavedGames.cs.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Nothing is configured here: saved games are always on.
    /// </summary>
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder EnableSavedGames()
            {
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames
{
    public partial class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform _instance;
        private static bool _debugLogEnabled;

        private readonly ILocalUser _localUser = new StandInLocalUser();

        private PlayGamesPlatform()
        {
        }

        public static bool DebugLogEnabled
        {
            get { return _debugLogEnabled; }
            set { _debugLogEnabled = value; }
        }

        /// <summary>
        /// Made at once when InitializeInstance was not called first.
        /// </summary>
        public static PlayGamesPlatform Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PlayGamesPlatform();
                }
                return _instance;
            }
        }

        public ILocalUser localUser
        {
            get { return _localUser; }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            if (_instance != null)
            {
                Debug.LogWarning("PlayGamesPlatform already initialized. Ignoring this call.");
                return;
            }
            _instance = new PlayGamesPlatform();
        }

        /// <summary>
        /// Makes this platform the one Social uses.
        /// </summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }
    }
}
