// Stand-in for UnityEngine.Application: the data folders, version and language of this machine's run;
// OpenURL is logged.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Application
	{
		/// <summary>UNITY_PERSISTENT_DATA_PATH, else a "save" folder in the working directory (created).</summary>
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(Directory.GetCurrentDirectory(), "save");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string streamingAssetsPath
		{
			get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
		}

		/// <summary>The entry assembly's version ("1.0" when there is none, or under a test host).</summary>
		public static string version
		{
			get
			{
				Assembly entry = Assembly.GetEntryAssembly();
				Version v = entry == null ? null : entry.GetName().Version;
				if (v == null || entry.GetName().Name.StartsWith("testhost", StringComparison.OrdinalIgnoreCase) || (v.Major == 0 && v.Minor == 0 && v.Build <= 0 && v.Revision <= 0))
				{
					return "1.0";
				}
				if (v.Revision > 0)
				{
					return v.ToString(4);
				}
				return v.Build > 0 ? v.ToString(3) : v.ToString(2);
			}
		}

		public static SystemLanguage systemLanguage
		{
			get { return SystemLanguage.English; }
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}
	}

	public enum SystemLanguage
	{
		Chinese = 6,
		English = 10,
		ChineseSimplified = 40,
		ChineseTraditional = 41
	}
}
