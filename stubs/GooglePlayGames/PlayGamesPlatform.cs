// Stand-in for Google Play Games for Unity, sign-in part (GooglePlayGames.PlayGamesPlatform,
// GooglePlayGames.BasicApi.PlayGamesClientConfiguration): no network; the local player signs in.
// The saved-games part is in SavedGames.cs.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        private readonly bool _enableSavedGames;

        private PlayGamesClientConfiguration(Builder builder)
        {
            _enableSavedGames = builder.HasEnabledSavedGames;
        }

        public bool EnableSavedGames
        {
            get { return _enableSavedGames; }
        }

        public class Builder
        {
            internal bool HasEnabledSavedGames;

            public Builder EnableSavedGames()
            {
                HasEnabledSavedGames = true;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration(this);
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

        private readonly PlayGamesClientConfiguration _configuration;
        private readonly ILocalUser _localUser = new StandInLocalUser();

        private PlayGamesPlatform(PlayGamesClientConfiguration configuration)
        {
            _configuration = configuration;
        }

        public static bool DebugLogEnabled
        {
            get { return _debugLogEnabled; }
            set { _debugLogEnabled = value; }
        }

        /// <summary>
        /// Made with the default configuration when InitializeInstance was not called first.
        /// </summary>
        public static PlayGamesPlatform Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PlayGamesPlatform(new PlayGamesClientConfiguration.Builder().Build());
                }
                return _instance;
            }
        }

        /// <summary>
        /// The configuration the instance was made with.
        /// </summary>
        internal PlayGamesClientConfiguration Configuration
        {
            get { return _configuration; }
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
            _instance = new PlayGamesPlatform(configuration);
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
