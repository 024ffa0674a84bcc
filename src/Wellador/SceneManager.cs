using System;
using System.Collections.Generic;
using UnityEngine;
using LoadSceneMode = UnityEngine.SceneManagement.LoadSceneMode;
using Scene = UnityEngine.SceneManagement.Scene;

namespace Wellador
{
	/// <summary>
	/// LOAD replaces every scene on the stack; PUSH puts the scene on top of the current one.
	/// </summary>
	public enum LoadSceneType
	{
		LOAD,
		PUSH
	}

	/// <summary>
	/// The game's scene stack over the engine's additive scene loading. Loads run one at a time in
	/// the order asked: the bundles to unload are unloaded, the bundles to load are loaded, the
	/// scene is loaded, its SceneComponent receives the parameters before its Start, and
	/// onFinishedLoadingScene fires (always later than the LoadScene call that asked for it).
	/// Queued scenes are shown one at a time: each waits until the queued scene before it is closed.
	/// </summary>
	public static class SceneManager
	{
		/// <summary>
		/// A scene on the stack, from the moment it is asked for until it is closed.
		/// </summary>
		class StackedScene
		{
			public string sceneName;
			public SceneParameters sceneParameters;
			public BundleLoadingParameters bundleLoadingParameters;
			public bool isQueued;
			public bool isLoaded;
			public bool isClosed;
			public Scene scene;
		}

		/// <summary>
		/// A scene asked for with QueueScene, waiting for its turn.
		/// </summary>
		class QueuedScene
		{
			public string sceneName;
			public SceneParameters sceneParameters;
			public BundleLoadingParameters bundleLoadingParameters;
			public LoadSceneType loadSceneType;
		}

		/// <summary>
		/// Fires after each scene load has finished (the scene is loaded and has its parameters).
		/// </summary>
		public static event Action onFinishedLoadingScene;

		// bottom first; holds the scenes still loading too
		static List<StackedScene> _sceneStack = new List<StackedScene>();
		// scenes on the stack still to be loaded, in the order asked
		static Queue<StackedScene> _scenesToLoad = new Queue<StackedScene>();
		static Queue<QueuedScene> _queuedScenes = new Queue<QueuedScene>();
		static StackedScene _loadingScene;
		static int _unloadingScenesCount;
		static Action _toCallOnScenesUnloaded;

		public static void LoadScene(string sceneName, SceneParameters sceneParameters, BundleLoadingParameters bundleLoadingParameters = null, LoadSceneType loadSceneType = LoadSceneType.LOAD)
		{
			AddScene(sceneName, sceneParameters, bundleLoadingParameters, loadSceneType, false);
			StartNextQueuedScene();
			LoadNextScene();
		}

		/// <summary>
		/// Like LoadScene, but the scene waits until every scene queued before it has been shown
		/// and closed.
		/// </summary>
		public static void QueueScene(string sceneName, SceneParameters sceneParameters, BundleLoadingParameters bundleLoadingParameters = null, LoadSceneType loadSceneType = LoadSceneType.PUSH)
		{
			var queuedScene = new QueuedScene();
			queuedScene.sceneName = sceneName;
			queuedScene.sceneParameters = sceneParameters;
			queuedScene.bundleLoadingParameters = bundleLoadingParameters;
			queuedScene.loadSceneType = loadSceneType;
			_queuedScenes.Enqueue(queuedScene);

			StartNextQueuedScene();
			LoadNextScene();
		}

		/// <summary>
		/// Closes the topmost scene of that name: it is taken off the stack at once and unloaded
		/// (its objects destroyed) by the engine. A scene still loading is dropped when it arrives.
		/// </summary>
		public static void UnloadScene(string sceneName)
		{
			for (int i = _sceneStack.Count - 1; i >= 0; i--)
			{
				if (_sceneStack[i].sceneName == sceneName)
				{
					CloseScene(_sceneStack[i]);
					StartNextQueuedScene();
					LoadNextScene();
					return;
				}
			}

			Debug.LogWarning("SceneManager: Cannot unload " + sceneName + " as it is not on the scene stack.");
		}

		/// <summary>
		/// The name of the scene on top of the stack, or null if there is none. With
		/// includeLoadingScenes a scene asked for but still loading counts; without it, only
		/// scenes that have finished loading do.
		/// </summary>
		public static string GetTopmostScene(bool includeLoadingScenes = false)
		{
			for (int i = _sceneStack.Count - 1; i >= 0; i--)
			{
				if (includeLoadingScenes || _sceneStack[i].isLoaded)
				{
					return _sceneStack[i].sceneName;
				}
			}
			return null;
		}

		/// <summary>
		/// The name of the scene at the bottom of the stack, the one last loaded with LOAD, which
		/// pushed scenes sit on (counted as soon as it is asked for); null if there is none.
		/// </summary>
		public static string GetCurrentSceneName()
		{
			if (_sceneStack.Count <= 0)
			{
				return null;
			}
			return _sceneStack[0].sceneName;
		}

		static void AddScene(string sceneName, SceneParameters sceneParameters, BundleLoadingParameters bundleLoadingParameters, LoadSceneType loadSceneType, bool isQueued)
		{
			if (loadSceneType == LoadSceneType.LOAD)
			{
				var scenesToClose = new List<StackedScene>(_sceneStack);
				foreach (var sceneToClose in scenesToClose)
				{
					CloseScene(sceneToClose);
				}
			}

			var stackedScene = new StackedScene();
			stackedScene.sceneName = sceneName;
			stackedScene.sceneParameters = sceneParameters;
			stackedScene.bundleLoadingParameters = bundleLoadingParameters;
			stackedScene.isQueued = isQueued;
			_sceneStack.Add(stackedScene);
			_scenesToLoad.Enqueue(stackedScene);
		}

		/// <summary>
		/// Starts the first waiting queued scene unless a queued scene is still on the stack.
		/// </summary>
		static void StartNextQueuedScene()
		{
			if (_queuedScenes.Count <= 0)
			{
				return;
			}

			foreach (var stackedScene in _sceneStack)
			{
				if (stackedScene.isQueued)
				{
					return;
				}
			}

			var queuedScene = _queuedScenes.Dequeue();
			AddScene(queuedScene.sceneName, queuedScene.sceneParameters, queuedScene.bundleLoadingParameters, queuedScene.loadSceneType, true);
		}

		static void CloseScene(StackedScene stackedScene)
		{
			_sceneStack.Remove(stackedScene);
			stackedScene.isClosed = true;

			if (stackedScene.isLoaded)
			{
				UnloadEngineScene(stackedScene);
			}
		}

		/// <summary>
		/// Unloads the very scene that was loaded for this entry, as several scenes may share a name.
		/// </summary>
		static void UnloadEngineScene(StackedScene stackedScene)
		{
			if (!stackedScene.scene.isLoaded)
			{
				return;
			}

			DebugOverlay.Log("SceneManager: Unloading scene " + stackedScene.sceneName, true, 2);
			var operation = UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(stackedScene.scene);
			if (operation == null)
			{
				return;
			}

			_unloadingScenesCount++;
			operation.completed += asyncOperation =>
			{
				_unloadingScenesCount--;
				if (_unloadingScenesCount <= 0 && _toCallOnScenesUnloaded != null)
				{
					var toCall = _toCallOnScenesUnloaded;
					_toCallOnScenesUnloaded = null;
					toCall();
				}
			};
		}

		/// <summary>
		/// Starts loading the next scene asked for, unless a load is running already.
		/// </summary>
		static void LoadNextScene()
		{
			if (_loadingScene != null)
			{
				return;
			}

			while (_scenesToLoad.Count > 0)
			{
				var stackedScene = _scenesToLoad.Dequeue();
				if (!stackedScene.isClosed)
				{
					_loadingScene = stackedScene;
					// the scenes a LOAD replaces go away before its bundles change
					WaitForUnloadedScenes(() => LoadBundles(stackedScene, () => WaitForUnloadedScenes(() => LoadEngineScene(stackedScene))));
					return;
				}
			}
		}

		/// <summary>
		/// Unloads the bundles to unload, then loads the bundles to load (all at once) and calls
		/// toCallOnDone when every one has loaded or failed.
		/// </summary>
		static void LoadBundles(StackedScene stackedScene, Action toCallOnDone)
		{
			var bundleLoadingParameters = stackedScene.bundleLoadingParameters;
			if (bundleLoadingParameters == null)
			{
				toCallOnDone();
				return;
			}

			var assetManager = bundleLoadingParameters.assetManager;
			if (assetManager == null)
			{
				Debug.LogError("SceneManager: No AssetBundleManager given to load the bundles of " + stackedScene.sceneName);
				toCallOnDone();
				return;
			}

			if (bundleLoadingParameters.bundlesToUnload != null)
			{
				foreach (var bundleToUnload in bundleLoadingParameters.bundlesToUnload)
				{
					assetManager.UnloadAssetBundle(bundleToUnload, true);
				}
			}

			var bundlesToLoad = bundleLoadingParameters.bundlesToLoad;
			if (bundlesToLoad == null || bundlesToLoad.Length <= 0)
			{
				toCallOnDone();
				return;
			}

			int bundlesLeft = bundlesToLoad.Length;
			Action onBundleDone = () =>
			{
				bundlesLeft--;
				if (bundlesLeft == 0)
				{
					toCallOnDone();
				}
			};

			foreach (var bundleToLoad in bundlesToLoad)
			{
				var bundleName = bundleToLoad;
				assetManager.LoadAssetBundle(bundleName).Done(
					assetBundle => onBundleDone(),
					exception =>
					{
						Debug.LogError("SceneManager: Could not load bundle " + bundleName + " for " + stackedScene.sceneName + ". " + exception.Message);
						onBundleDone();
					});
			}
		}

		/// <summary>
		/// Calls toCallOnDone once the engine has finished every scene unload asked so far, so a
		/// scene never loads while one of the same name is still going away.
		/// </summary>
		static void WaitForUnloadedScenes(Action toCallOnDone)
		{
			if (_unloadingScenesCount <= 0)
			{
				toCallOnDone();
				return;
			}
			_toCallOnScenesUnloaded = toCallOnDone;
		}

		static void LoadEngineScene(StackedScene stackedScene)
		{
			if (stackedScene.isClosed)
			{
				FinishLoading(stackedScene);
				return;
			}

			DebugOverlay.Log("SceneManager: Loading scene " + stackedScene.sceneName, true, 2);
			var operation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(stackedScene.sceneName, LoadSceneMode.Additive);
			operation.completed += asyncOperation =>
			{
				stackedScene.isLoaded = true;
				stackedScene.scene = FindLastLoadedScene(stackedScene.sceneName);
				if (stackedScene.isClosed)
				{
					// closed while loading: it goes away at once, without starting
					foreach (var rootGameObject in stackedScene.scene.GetRootGameObjects())
					{
						rootGameObject.SetActive(false);
					}
					UnloadEngineScene(stackedScene);
				}
				else
				{
					var sceneComponent = FindSceneComponent(stackedScene.scene);
					if (sceneComponent != null && stackedScene.sceneParameters != null)
					{
						try
						{
							sceneComponent.ReceiveSceneParameters(stackedScene.sceneParameters);
						}
						catch (Exception exception)
						{
							Debug.LogError("SceneManager: " + stackedScene.sceneName + " could not receive its parameters. " + exception);
						}
					}
				}
				FinishLoading(stackedScene);
			};
		}

		static void FinishLoading(StackedScene stackedScene)
		{
			_loadingScene = null;

			if (!stackedScene.isClosed)
			{
				DebugOverlay.Log("SceneManager: Finished loading scene " + stackedScene.sceneName, true, 2);
				if (onFinishedLoadingScene != null)
				{
					try
					{
						onFinishedLoadingScene();
					}
					catch (Exception exception)
					{
						Debug.LogError("SceneManager: Error after loading " + stackedScene.sceneName + ". " + exception);
					}
				}
			}

			StartNextQueuedScene();
			LoadNextScene();
		}

		/// <summary>
		/// The engine's scene of that name loaded last, which is the one just loaded, as loads run
		/// one at a time.
		/// </summary>
		static Scene FindLastLoadedScene(string sceneName)
		{
			var found = default(Scene);
			for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
			{
				var scene = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);
				if (scene.name == sceneName)
				{
					found = scene;
				}
			}
			return found;
		}

		/// <summary>
		/// The SceneComponent on a root object of the scene; null for scenes whose root script is a
		/// plain MonoBehaviour.
		/// </summary>
		static SceneComponent FindSceneComponent(Scene scene)
		{
			foreach (var rootGameObject in scene.GetRootGameObjects())
			{
				foreach (var sceneComponent in rootGameObject.GetComponentsInChildren<SceneComponent>())
				{
					return sceneComponent;
				}
			}
			return null;
		}
	}
}
