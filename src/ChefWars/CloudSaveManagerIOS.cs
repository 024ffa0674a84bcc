using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using EPPZ.Cloud.Plugin;
using Debug = Wellador.Debug;

namespace ChefWars
{
    /// <summary>
    /// Cloud copies of the saves in the iCloud key-value store (eppz! Cloud): the value under a
    /// save id is the save written with BinaryFormatter, as Base64 text.
    /// </summary>
    public class CloudSaveManagerIOS
    {
        /// <summary>
        /// Brings the key-value store up to date before anything reads it.
        /// </summary>
        public static void Initialize()
        {
            Cloud.Synchronize();
            DebugOverlay.Log("CloudSaveManagerIOS: Initialized.", true, 2);
        }

        /// <summary>
        /// The value stored under saveId, or default(T) when there is none or it cannot be read.
        /// </summary>
        public static T LoadGameData<T>(string saveId)
        {
            string storedValue = Cloud.StringForKey(saveId);
            if (string.IsNullOrEmpty(storedValue))
            {
                DebugOverlay.Log("CloudSaveManagerIOS: No cloud save of " + saveId + ".", true, 2);
                return default(T);
            }

            try
            {
                BinaryFormatter bFormatter = new BinaryFormatter();
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(storedValue)))
                {
                    return (T)bFormatter.Deserialize(stream);
                }
            }
            catch (Exception exception)
            {
                Debug.LogError("CloudSaveManagerIOS: Could not read the cloud save of " + saveId + ". " + exception);
                return default(T);
            }
        }
    }
}
