// Stand-in for UnityEngine.AssetBundle, AsyncOperation, AssetBundleCreateRequest and AssetBundleRequest.
// A bundle is a folder with one file per asset (JSON data as .json, blank art as empty files); every
// load finishes at the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public class AsyncOperation
	{
		bool _isDone;
		Action<AsyncOperation> _completed;

		public AsyncOperation()
		{
			World.pendingOps.Add(this);
		}

		/// <summary>Fires when the operation finishes; a handler added after that is called at once.</summary>
		public event Action<AsyncOperation> completed
		{
			add
			{
				if (_isDone)
				{
					Call(value);
				}
				else
				{
					_completed += value;
				}
			}
			remove
			{
				_completed -= value;
			}
		}

		/// <summary>The operation's work, done at the frame it finishes.</summary>
		internal virtual void Finish()
		{
		}

		internal void Complete()
		{
			try
			{
				Finish();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			_isDone = true;
			Action<AsyncOperation> handlers = _completed;
			_completed = null;
			if (handlers != null)
			{
				foreach (Action<AsyncOperation> handler in handlers.GetInvocationList())
				{
					Call(handler);
				}
			}
		}

		void Call(Action<AsyncOperation> handler)
		{
			try
			{
				handler(this);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		readonly string _path;
		AssetBundle _assetBundle;

		internal AssetBundleCreateRequest(string path)
		{
			_path = path;
		}

		public AssetBundle assetBundle
		{
			get { return _assetBundle; }
		}

		internal override void Finish()
		{
			_assetBundle = AssetBundle.Open(_path);
		}
	}

	public class AssetBundleRequest : AsyncOperation
	{
		readonly AssetBundle _bundle;
		readonly string _name;
		readonly Type _type;
		Object _asset;

		internal AssetBundleRequest(AssetBundle bundle, string name, Type type)
		{
			_bundle = bundle;
			_name = name;
			_type = type;
		}

		public Object asset
		{
			get { return _asset; }
		}

		internal override void Finish()
		{
			_asset = _bundle == null ? null : _bundle.Load(_name, _type);
		}
	}

	public class AssetBundle : Object
	{
		static readonly List<AssetBundle> loadedBundles = new List<AssetBundle>();
		static readonly string[] textExtensions = { ".json", ".txt", ".bytes", ".csv", ".xml" };

		string _folder;
		string[] _files;
		readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			return new AssetBundleCreateRequest(path);
		}

		internal static AssetBundle Open(string path)
		{
			string folder = Path.GetFullPath(path);
			if (!Directory.Exists(folder))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			foreach (AssetBundle loaded in loadedBundles)
			{
				if (loaded._folder == folder)
				{
					Debug.LogError("The AssetBundle '" + path + "' can't be loaded because another AssetBundle with the same files is already loaded.");
					return null;
				}
			}
			var bundle = new AssetBundle();
			bundle._folder = folder;
			bundle.name = Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar));
			loadedBundles.Add(bundle);
			return bundle;
		}

		/// <summary>The asset files: every file under the folder but hidden ones, in name order.</summary>
		string[] Files()
		{
			if (_files == null)
			{
				_files = !Directory.Exists(_folder) ? new string[0] : Directory.GetFiles(_folder, "*", SearchOption.AllDirectories)
					.Where(f => !Path.GetFileName(f).StartsWith(".", StringComparison.Ordinal))
					.OrderBy(f => f, StringComparer.Ordinal)
					.ToArray();
			}
			return _files;
		}

		string AssetPath(string file)
		{
			string relative = Path.GetRelativePath(_folder, file).Replace(Path.DirectorySeparatorChar, '/');
			return ("assets/" + name + "/" + relative).ToLowerInvariant();
		}

		/// <summary>Matches the asset's name without extension, its file name, or its full asset path, ignoring case.</summary>
		string FindFile(string assetName, Type type)
		{
			if (string.IsNullOrEmpty(assetName))
			{
				return null;
			}
			List<string> matches = Files().Where(f =>
				string.Equals(Path.GetFileNameWithoutExtension(f), assetName, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(Path.GetFileName(f), assetName, StringComparison.OrdinalIgnoreCase)
				|| string.Equals(AssetPath(f), assetName, StringComparison.OrdinalIgnoreCase)).ToList();
			if (matches.Count == 0)
			{
				return null;
			}
			bool wantsText = type != null && typeof(TextAsset).IsAssignableFrom(type);
			string preferred = matches.FirstOrDefault(f => IsText(f) == wantsText);
			// Even when no match is of the wanted kind, the first match is still taken, so a load
			// of any type finds a file of that name and Load builds an asset of the asked type
			// from it; Unity gives null when the bundle holds no asset of that type.
			return preferred ?? matches[0];
		}

		static bool IsText(string file)
		{
			return textExtensions.Contains(Path.GetExtension(file).ToLowerInvariant());
		}

		public bool Contains(string name)
		{
			return FindFile(name, null) != null;
		}

		public string[] GetAllAssetNames()
		{
			return Files().Select(AssetPath).ToArray();
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
		{
			return new AssetBundleRequest(this, name, typeof(T));
		}

		/// <summary>A TextAsset holds the file's text; any other type is a blank asset named after the file.</summary>
		internal Object Load(string assetName, Type type)
		{
			if (destroyed)
			{
				return null;
			}
			string file = FindFile(assetName, type);
			if (file == null)
			{
				return null;
			}
			string key = type.FullName + ":" + file;
			Object asset;
			if (_loaded.TryGetValue(key, out asset) && asset != null)
			{
				return asset;
			}
			string assetName2 = Path.GetFileNameWithoutExtension(file);
			// A load typed as Object gets a TextAsset for a text extension and a Sprite for any
			// other file, whatever the file holds; Unity gives the asset's own type.
			if (type == typeof(Object))
			{
				type = IsText(file) ? typeof(TextAsset) : typeof(Sprite);
			}
			asset = SceneContent.CreateAsset(type, assetName2, 0);
			var textAsset = asset as TextAsset;
			if (textAsset != null)
			{
				textAsset.SetText(File.ReadAllText(file));
			}
			if (asset != null)
			{
				_loaded[key] = asset;
			}
			return asset;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				foreach (Object asset in _loaded.Values)
				{
					asset.destroyed = true;
				}
			}
			_loaded.Clear();
			loadedBundles.Remove(this);
			destroyed = true;
		}

		public static void UnloadAllAssetBundles(bool unloadAllObjects)
		{
			foreach (AssetBundle bundle in loadedBundles.ToArray())
			{
				bundle.Unload(unloadAllObjects);
			}
		}

		internal static void ResetAll()
		{
			UnloadAllAssetBundles(true);
		}
	}
}
