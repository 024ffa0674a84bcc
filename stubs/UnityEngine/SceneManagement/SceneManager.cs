// Stand-in for UnityEngine.SceneManagement: scenes are not written, so loading scene "X" makes a scene
// whose root object "X" holds the game's component class named X, filled as scene content.
using UnityEngine;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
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

	/// <summary>Loads finish at the next frame; a loaded scene is added to those loaded.</summary>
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

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			return new SceneLoad(sceneName);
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

			internal SceneLoad(string name)
			{
				_name = name;
			}

			internal override void Finish()
			{
				World.LoadScene(_name);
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
