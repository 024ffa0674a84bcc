// Stand-in for UnityEngine.Resources: Load gives a blank asset of the asked type named after the path's
// last part (the same one for the same path and type).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = systemTypeInstance.FullName + ":" + path;
			Object asset;
			if (!loaded.TryGetValue(key, out asset) || asset == null)
			{
				string name = path.Substring(path.LastIndexOf('/') + 1);
				asset = SceneContent.CreateAsset(systemTypeInstance, name, 0);
				loaded[key] = asset;
			}
			return asset;
		}

		internal static void ResetAll()
		{
			loaded.Clear();
		}
	}
}
