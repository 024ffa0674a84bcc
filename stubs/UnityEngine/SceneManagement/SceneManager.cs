// Stand-in for UnityEngine.SceneManagement: scenes are not written, so loading scene "X" makes a scene
// whose root object "X" holds the game's component class named X, filled as scene content.
using UnityEngine;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public struct Scene
	{
		internal readonly SceneData data;

		internal Scene(SceneData data)
		{
			this.data = data;
		}

		public string name
		{
			get { return data == null ? null : data.name; }
		}

		public bool isLoaded
		{
			get { return data != null && data.isLoaded; }
		}

		public bool IsValid()
		{
			return data != null;
		}

		public GameObject[] GetRootGameObjects()
		{
			return data == null ? new GameObject[0] : data.roots.ToArray();
		}

		public static bool operator ==(Scene a, Scene b)
		{
			return ReferenceEquals(a.data, b.data);
		}

		public static bool operator !=(Scene a, Scene b)
		{
			return !ReferenceEquals(a.data, b.data);
		}

		public override bool Equals(object other)
		{
			return other is Scene && this == (Scene)other;
		}

		public override int GetHashCode()
		{
			return data == null ? 0 : data.handle;
		}
	}

	/// <summary>Loads finish at the next frame (LoadScene too, as in Unity); Single unloads the other scenes.</summary>
	public static class SceneManager
	{
		public static int sceneCount
		{
			get { return World.scenes.Count; }
		}

		/// <summary>The loaded scenes in load order.</summary>
		public static Scene GetSceneAt(int index)
		{
			return new Scene(World.scenes[index]);
		}

		public static Scene GetSceneByName(string name)
		{
			foreach (SceneData scene in World.scenes)
			{
				if (scene.name == name)
				{
					return new Scene(scene);
				}
			}
			return new Scene(null);
		}

		public static Scene GetActiveScene()
		{
			return new Scene(World.ActiveScene);
		}

		public static bool SetActiveScene(Scene scene)
		{
			if (scene.data == null || !scene.data.isLoaded || !World.scenes.Contains(scene.data))
			{
				return false;
			}
			World.ActiveScene = scene.data;
			return true;
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			new SceneLoad(sceneName, mode);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			return new SceneLoad(sceneName, mode);
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			return UnloadSceneAsync(GetSceneByName(sceneName));
		}

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			if (scene.data == null || !World.scenes.Contains(scene.data))
			{
				Debug.LogError("Scene to unload is invalid");
				return null;
			}
			return new SceneUnload(scene.data);
		}

		sealed class SceneLoad : AsyncOperation
		{
			readonly string _name;
			readonly LoadSceneMode _mode;

			internal SceneLoad(string name, LoadSceneMode mode)
			{
				_name = name;
				_mode = mode;
			}

			internal override void Finish()
			{
				World.LoadScene(_name, _mode);
			}
		}

		sealed class SceneUnload : AsyncOperation
		{
			readonly SceneData _scene;

			internal SceneUnload(SceneData scene)
			{
				_scene = scene;
			}

			internal override void Finish()
			{
				if (World.scenes.Contains(_scene))
				{
					World.UnloadScene(_scene);
				}
			}
		}
	}
}
