// Stand-in for Google Play Games for Unity, saved-games part (PlayGamesPlatform.SavedGame and
// GooglePlayGames.BasicApi.SavedGame): no network; each saved game is a file under
// Application.persistentDataPath/cloud/. Callbacks run at once, before the call returns.
using System;
using System.IO;
using UnityEngine;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames.BasicApi
{
    public enum DataSource
    {
        ReadCacheOrNetwork = 1
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus
    {
        Success = 1,
        InternalError = -2,
        AuthenticationError = -3,
        BadInputError = -4
    }

    public enum ConflictResolutionStrategy
    {
        UseLongestPlaytime = 0
    }

    public interface ISavedGameMetadata
    {
        bool IsOpen { get; }
        string Filename { get; }
    }

    /// <summary>
    /// The saved game's description is not kept: files have no metadata.
    /// </summary>
    public struct SavedGameMetadataUpdate
    {
        public struct Builder
        {
            public Builder WithUpdatedDescription(string description)
            {
                return this;
            }

            public SavedGameMetadataUpdate Build()
            {
                return new SavedGameMetadataUpdate();
            }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source,
            ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);

        void ReadBinaryData(ISavedGameMetadata metadata,
            Action<SavedGameRequestStatus, byte[]> completedCallback);

        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata,
            byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);

        void Delete(ISavedGameMetadata metadata);
    }

    /// <summary>
    /// A saved game: its file name and whether it is open for reading and committing. Opening
    /// gives an open one; committing closes it, as with the real service.
    /// </summary>
    internal class StandInSavedGameMetadata : ISavedGameMetadata
    {
        private readonly string _filename;
        private readonly bool _isOpen;

        internal StandInSavedGameMetadata(string filename, bool isOpen)
        {
            _filename = filename;
            _isOpen = isOpen;
        }

        public bool IsOpen
        {
            get { return _isOpen; }
        }

        public string Filename
        {
            get { return _filename; }
        }
    }

    /// <summary>
    /// Keeps every saved game as the file persistentDataPath/cloud/&lt;filename&gt;. A saved game
    /// that was never committed reads as no bytes. Every request fails with AuthenticationError
    /// until the local user has signed in.
    /// </summary>
    internal class StandInSavedGameClient : ISavedGameClient
    {
        private readonly PlayGamesPlatform _platform;

        internal StandInSavedGameClient(PlayGamesPlatform platform)
        {
            _platform = platform;
        }

        private static string CloudFolder
        {
            get { return Path.Combine(Application.persistentDataPath, "cloud"); }
        }

        private static string PathOf(ISavedGameMetadata metadata)
        {
            return Path.Combine(CloudFolder, metadata.Filename);
        }

        private bool IsAuthenticated
        {
            get { return _platform.localUser.authenticated; }
        }

        /// <summary>
        /// Any name the file system accepts passes this check. The real client accepts only
        /// letters, digits and - . _ ~, up to 100 characters, so a name that works with this stub
        /// can still get BadInputError on a device.
        /// </summary>
        private static bool IsValidFilename(string filename)
        {
            return !string.IsNullOrEmpty(filename) && filename.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// The data source and conflict strategy are ignored here, since each name maps to one
        /// local file. The real client uses them to choose between conflicting versions held by the
        /// service.
        /// </summary>
        public void OpenWithAutomaticConflictResolution(string filename, DataSource source,
            ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
        {
            if (!IsAuthenticated)
            {
                completedCallback(SavedGameRequestStatus.AuthenticationError, null);
                return;
            }
            if (!IsValidFilename(filename))
            {
                completedCallback(SavedGameRequestStatus.BadInputError, null);
                return;
            }
            completedCallback(SavedGameRequestStatus.Success, new StandInSavedGameMetadata(filename, true));
        }

        public void ReadBinaryData(ISavedGameMetadata metadata,
            Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            if (!IsAuthenticated)
            {
                completedCallback(SavedGameRequestStatus.AuthenticationError, null);
                return;
            }
            if (metadata == null || !metadata.IsOpen)
            {
                completedCallback(SavedGameRequestStatus.BadInputError, null);
                return;
            }

            byte[] data;
            try
            {
                string path = PathOf(metadata);
                data = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
            }
            catch (Exception exception)
            {
                Debug.LogError("PlayGamesPlatform: could not read saved game " + metadata.Filename + ": " + exception.Message);
                completedCallback(SavedGameRequestStatus.InternalError, null);
                return;
            }
            completedCallback(SavedGameRequestStatus.Success, data);
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata,
            byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
        {
            if (!IsAuthenticated)
            {
                completedCallback(SavedGameRequestStatus.AuthenticationError, null);
                return;
            }
            if (metadata == null || !metadata.IsOpen || updatedBinaryData == null)
            {
                completedCallback(SavedGameRequestStatus.BadInputError, null);
                return;
            }

            try
            {
                Directory.CreateDirectory(CloudFolder);
                File.WriteAllBytes(PathOf(metadata), updatedBinaryData);
            }
            catch (Exception exception)
            {
                Debug.LogError("PlayGamesPlatform: could not write saved game " + metadata.Filename + ": " + exception.Message);
                completedCallback(SavedGameRequestStatus.InternalError, null);
                return;
            }
            completedCallback(SavedGameRequestStatus.Success, new StandInSavedGameMetadata(metadata.Filename, false));
        }

        public void Delete(ISavedGameMetadata metadata)
        {
            if (!IsAuthenticated || metadata == null)
            {
                return;
            }

            try
            {
                string path = PathOf(metadata);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception exception)
            {
                Debug.LogError("PlayGamesPlatform: could not delete saved game " + metadata.Filename + ": " + exception.Message);
            }
        }
    }
}

namespace GooglePlayGames
{
    public partial class PlayGamesPlatform
    {
        private ISavedGameClient _savedGameClient;

        public ISavedGameClient SavedGame
        {
            get
            {
                if (_savedGameClient == null)
                {
                    _savedGameClient = new StandInSavedGameClient(this);
                }
                return _savedGameClient;
            }
        }
    }
}
