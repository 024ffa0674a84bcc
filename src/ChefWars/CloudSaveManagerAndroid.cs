using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine.Events;
using Wellador;
using Debug = Wellador.Debug;

namespace ChefWars
{
    /// <summary>
    /// Cloud copies of the saves in Google Play Games saved games: one saved game per save id,
    /// holding the SaveFile written with BinaryFormatter. Nothing is read or written while the
    /// player is not signed in.
    /// </summary>
    public class CloudSaveManagerAndroid
    {
        /// <summary>
        /// Whether the player is signed in to Google Play Games, which saved games need.
        /// </summary>
        public static bool IsConnected()
        {
            return PlayGamesPlatform.Instance.localUser.authenticated;
        }

        /// <summary>
        /// Writes saveFile as the cloud copy of saveId. On success the date of the last cloud
        /// save becomes its dateSaved.
        /// </summary>
        public static void SaveGameData<O>(string saveId, SaveFile<O> saveFile)
        {
            if (!IsConnected())
            {
                DebugOverlay.Log("CloudSaveManagerAndroid: Not connected, " + saveId + " is not saved to the cloud.", true, 2);
                return;
            }

            byte[] data;
            try
            {
                data = ToBytes(saveFile);
            }
            catch (Exception exception)
            {
                Debug.LogError("CloudSaveManagerAndroid: Could not serialize " + saveId + ". " + exception);
                return;
            }

            ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
            OpenSavedGame(saveId, "save", (metadata) =>
            {
                SavedGameMetadataUpdate update = new SavedGameMetadataUpdate.Builder()
                    .WithUpdatedDescription("Saved " + saveFile.dateSaved)
                    .Build();
                savedGameClient.CommitUpdate(metadata, update, data, (commitStatus, committedMetadata) =>
                {
                    if (commitStatus != SavedGameRequestStatus.Success)
                    {
                        Debug.LogError("CloudSaveManagerAndroid: Could not save " + saveId + ": " + commitStatus);
                        return;
                    }

                    CloudSaveManager.UpdateLastCloudSaveDate(saveFile.dateSaved, false);
                    DebugOverlay.Log("CloudSaveManagerAndroid: Saved " + saveId + " to the cloud.", true, 2);
                });
            });
        }

        /// <summary>
        /// Always calls back once: with the cloud copy of saveId, or with an empty SaveFile (null
        /// dateSaved) when there is none, the player is not signed in, or it cannot be read.
        /// </summary>
        public static void LoadGameData<O>(string saveId, UnityAction<SaveFile<O>> toCallOnLoaded)
        {
            if (!IsConnected())
            {
                DebugOverlay.Log("CloudSaveManagerAndroid: Not connected, no cloud save of " + saveId + ".", true, 2);
                toCallOnLoaded(new SaveFile<O>());
                return;
            }

            ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
            OpenSavedGame(saveId, "load", (metadata) =>
            {
                savedGameClient.ReadBinaryData(metadata, (readStatus, data) =>
                {
                    SaveFile<O> cloudSave = new SaveFile<O>();
                    if (readStatus != SavedGameRequestStatus.Success)
                    {
                        Debug.LogError("CloudSaveManagerAndroid: Could not read " + saveId + ": " + readStatus);
                    }
                    else if (data == null || data.Length == 0)
                    {
                        DebugOverlay.Log("CloudSaveManagerAndroid: No cloud save of " + saveId + ".", true, 2);
                    }
                    else
                    {
                        try
                        {
                            cloudSave = FromBytes<O>(data);
                            CloudSaveManager.UpdateLastCloudSaveDate(cloudSave.dateSaved, true);
                            DebugOverlay.Log("CloudSaveManagerAndroid: Loaded " + saveId + " from the cloud.", true, 2);
                        }
                        catch (Exception exception)
                        {
                            Debug.LogError("CloudSaveManagerAndroid: Could not deserialize " + saveId + ". " + exception);
                            cloudSave = new SaveFile<O>();
                        }
                    }

                    toCallOnLoaded(cloudSave);
                });
            }, () => toCallOnLoaded(new SaveFile<O>()));
        }

        /// <summary>
        /// Saves a small test file to the cloud, loads it back and logs whether the two match.
        /// </summary>
        public static void TestCloudSave()
        {
            const string testSaveId = "cloud_test";
            SaveFile<string> testSave = new SaveFile<string>();
            testSave.dateSaved = DateTime.Now.ToString();
            testSave.data = "cloud test " + DateTime.Now.Ticks;

            SaveGameData(testSaveId, testSave);
            LoadGameData<string>(testSaveId, (loadedSave) =>
            {
                if (loadedSave.data == testSave.data && loadedSave.dateSaved == testSave.dateSaved)
                {
                    DebugOverlay.Log("CloudSaveManagerAndroid: Cloud save test passed.", true);
                }
                else
                {
                    DebugOverlay.LogError("CloudSaveManagerAndroid: Cloud save test failed. Loaded: " + loadedSave.data, true);
                }
            });
        }

        /// <summary>
        /// Deletes the cloud copies of the given save ids.
        /// </summary>
        public static void ClearCloudSaves(string[] saveIds)
        {
            if (!IsConnected())
            {
                DebugOverlay.Log("CloudSaveManagerAndroid: Not connected, cloud saves are not cleared.", true, 2);
                return;
            }

            ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
            foreach (var saveId in saveIds)
            {
                var saveIdToClear = saveId;
                OpenSavedGame(saveIdToClear, "clear", (metadata) =>
                {
                    savedGameClient.Delete(metadata);
                    DebugOverlay.Log("CloudSaveManagerAndroid: Cleared cloud save " + saveIdToClear + ".", true);
                });
            }

            CloudSaveManager.lastCloudSaveDate = null;
        }

        /// <summary>
        /// Opens the saved game of saveId and hands it to toCallOnOpened. When it cannot be opened,
        /// logs why it was opened ("save", "load", "clear") and calls toCallOnFailed, if given.
        /// </summary>
        static void OpenSavedGame(string saveId, string purpose, UnityAction<ISavedGameMetadata> toCallOnOpened, UnityAction toCallOnFailed = null)
        {
            PlayGamesPlatform.Instance.SavedGame.OpenWithAutomaticConflictResolution(saveId, DataSource.ReadCacheOrNetwork,
                ConflictResolutionStrategy.UseLongestPlaytime, (status, metadata) =>
                {
                    if (status != SavedGameRequestStatus.Success)
                    {
                        Debug.LogError("CloudSaveManagerAndroid: Could not open " + saveId + " to " + purpose + ": " + status);
                        if (toCallOnFailed != null)
                        {
                            toCallOnFailed();
                        }
                        return;
                    }

                    toCallOnOpened(metadata);
                });
        }

        static byte[] ToBytes<O>(SaveFile<O> saveFile)
        {
            BinaryFormatter bFormatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream())
            {
                bFormatter.Serialize(stream, saveFile);
                return stream.ToArray();
            }
        }

        static SaveFile<O> FromBytes<O>(byte[] data)
        {
            BinaryFormatter bFormatter = new BinaryFormatter();
            using (MemoryStream stream = new MemoryStream(data))
            {
                return (SaveFile<O>)bFormatter.Deserialize(stream);
            }
        }
    }
}
