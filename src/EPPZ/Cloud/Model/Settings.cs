using UnityEngine;

namespace EPPZ.Cloud.Model
{
	[CreateAssetMenu(fileName = "Cloud settings", menuName = "eppz!/Cloud/Settings")]
	public class Settings : ScriptableObject
	{
		/// <summary>
		/// Key-value pair collection.
		/// </summary>
		public KeyValuePair[] keyValuePairs;

		/// <summary>
		/// Toggle whether to run `Setup` on `Start`.
		/// </summary>
		public bool initializeOnStart = true;

		/// <summary>
		/// Toggle logging.
		/// </summary>
		public bool log = true;

		/// <summary>
		/// Linear search that returns the first pair whose key matches exactly. When none match it
		/// logs a warning and returns null, so callers must check for null.
		/// </summary>
		public KeyValuePair KeyValuePairForKey(string key)
		{
			foreach (KeyValuePair keyValuePair in keyValuePairs)
			{
				if (keyValuePair.key == key)
				{
					return keyValuePair;
				}
			}

			Debug.LogWarning("eppz! Cloud: Cannot find registered key for `" + key + "`.");
			return null;
		}
	}
}
