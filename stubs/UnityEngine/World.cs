// Part of the engine stand-in (no Unity counterpart): the live objects, the scenes, the lifecycle
// calls (Awake, Start, Update, OnDestroy), the end-of-frame destroy queue and the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>A loaded scene: its name and root objects.</summary>
	internal sealed class SceneData
	{
		public string name;
		public int handle;
		public bool isLoaded;
		public readonly List<GameObject> roots = new List<GameObject>();
	}

	internal static class World
	{
		/// <summary>
		/// A fixed step, unlike Unity's measured frame time, so game time is frame count times 1/30
		/// s: Time.time reads 3 after 90 frames.
		/// </summary>
		internal const double FrameTime = 1.0 / 30.0;

		internal static readonly List<SceneData> scenes = new List<SceneData>();
		internal static readonly List<GameObject> assetObjects = new List<GameObject>();
		internal static readonly List<Component> components = new List<Component>();
		internal static readonly List<AsyncOperation> pendingOps = new List<AsyncOperation>();
		static readonly List<Object> destroyQueue = new List<Object>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static SceneData _active;
		static SceneData _dontDestroyScene;
		static int _nextHandle = 1;
		internal static int frameCount;
		internal static int holdAwake;

		internal static SceneData ActiveScene
		{
			get
			{
				if (_active == null || !scenes.Contains(_active))
				{
					_active = scenes.Count > 0 ? scenes[0] : NewScene("Boot");
				}
				return _active;
			}
		}

		/// <summary>The scene loaded last.</summary>
		internal static SceneData TopScene
		{
			get { return scenes.Count > 0 ? scenes[scenes.Count - 1] : ActiveScene; }
		}

		internal static SceneData DontDestroyScene
		{
			get
			{
				if (_dontDestroyScene == null)
				{
					_dontDestroyScene = new SceneData { name = "DontDestroyOnLoad", handle = _nextHandle++, isLoaded = true };
				}
				return _dontDestroyScene;
			}
		}

		internal static SceneData NewScene(string name)
		{
			var scene = new SceneData { name = name, handle = _nextHandle++, isLoaded = true };
			scenes.Add(scene);
			return scene;
		}

		internal static double Time
		{
			get { return frameCount * FrameTime; }
		}

		// ---- objects and components ----

		internal static void Attach(GameObject gameObject, Component component)
		{
			component.owner = gameObject;
			gameObject.components.Add(component);
			components.Add(component);
		}

		internal static GameObject NewChild(string name, GameObject parent)
		{
			var child = new GameObject(name, parent.isAsset ? null : parent.sceneData ?? ActiveScene, parent.isAsset);
			child.transform.SetParent(parent.transform, false);
			return child;
		}

		internal static Component AddComponent(GameObject gameObject, Type type, bool awake)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type))
			{
				throw new ArgumentException("AddComponent asks for " + type + ", which is not a component class.");
			}
			if (typeof(Transform).IsAssignableFrom(type))
			{
				return gameObject.transform;
			}
			if (type.IsAbstract)
			{
				Debug.LogError("Cannot add a component of the abstract class " + type.Name + " to " + gameObject.name + ".");
				return null;
			}
			foreach (Type required in RequiredTypes(type))
			{
				if (gameObject.FindComponent(required) == null)
				{
					Type concrete = SceneContent.ConcreteType(required);
					if (concrete != null)
					{
						AddComponent(gameObject, concrete, awake);
					}
				}
			}
			var component = (Component)Activator.CreateInstance(type, true);
			Attach(gameObject, component);
			if (awake)
			{
				AwakeComponent(component);
			}
			return component;
		}

		internal static IEnumerable<Type> RequiredTypes(Type type)
		{
			foreach (RequireComponent attribute in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type required in new[] { attribute.m_Type0, attribute.m_Type1, attribute.m_Type2 })
				{
					if (required != null)
					{
						yield return required;
					}
				}
			}
		}

		/// <summary>Moves an object under a new parent (or to its scene's roots), keeping scene membership right.</summary>
		internal static void Reparent(GameObject gameObject, Transform newParent)
		{
			Transform transform = gameObject.transform;
			Detach(gameObject);
			transform.parentTransform = newParent;
			if (newParent != null)
			{
				newParent.children.Add(transform);
				SetScene(gameObject, newParent.gameObject.sceneData, newParent.gameObject.isAsset);
			}
			else if (gameObject.isAsset)
			{
				assetObjects.Add(gameObject);
			}
			else
			{
				if (gameObject.sceneData == null)
				{
					SetScene(gameObject, ActiveScene, false);
				}
				gameObject.sceneData.roots.Add(gameObject);
			}
			AwakeSubtree(gameObject);
		}

		/// <summary>Takes an object out of its parent's children, or out of the asset or scene roots.</summary>
		static void Detach(GameObject gameObject)
		{
			Transform transform = gameObject.transform;
			if (transform.parentTransform != null)
			{
				transform.parentTransform.children.Remove(transform);
			}
			else if (gameObject.isAsset)
			{
				assetObjects.Remove(gameObject);
			}
			else if (gameObject.sceneData != null)
			{
				gameObject.sceneData.roots.Remove(gameObject);
			}
		}

		static void SetScene(GameObject gameObject, SceneData scene, bool asset)
		{
			gameObject.sceneData = asset ? null : scene;
			gameObject.isAsset = asset;
			foreach (Transform child in gameObject.transform.children)
			{
				SetScene(child.gameObject, scene, asset);
			}
		}

		internal static void MoveToDontDestroyOnLoad(GameObject gameObject)
		{
			if (gameObject.isAsset || gameObject.destroyed)
			{
				return;
			}
			// A child is first detached and made a root here, keeping its world position, and then
			// kept across loads. Unity instead warns that this works only for root objects and
			// leaves the child where it is.
			if (gameObject.transform.parentTransform != null)
			{
				gameObject.transform.SetParent(null, true);
			}
			if (gameObject.sceneData == DontDestroyScene)
			{
				return;
			}
			if (gameObject.sceneData != null)
			{
				gameObject.sceneData.roots.Remove(gameObject);
			}
			SetScene(gameObject, DontDestroyScene, false);
			DontDestroyScene.roots.Add(gameObject);
		}

		internal static void CollectSubtree(GameObject gameObject, List<GameObject> into)
		{
			into.Add(gameObject);
			foreach (Transform child in gameObject.transform.children)
			{
				CollectSubtree(child.gameObject, into);
			}
		}

		/// <summary>Every live object in the loaded scenes (load order), then those kept across loads.</summary>
		internal static List<GameObject> AllSceneObjects()
		{
			var all = new List<GameObject>();
			var sceneList = new List<SceneData>(scenes);
			if (_dontDestroyScene != null)
			{
				sceneList.Add(_dontDestroyScene);
			}
			foreach (SceneData scene in sceneList)
			{
				foreach (GameObject root in scene.roots.ToArray())
				{
					CollectSubtree(root, all);
				}
			}
			return all;
		}

		// ---- lifecycle ----

		internal static void AwakeComponent(Component component)
		{
			if (holdAwake > 0 || component.awoken || component.destroyed || component.owner == null || !component.owner.activeInHierarchy)
			{
				return;
			}
			component.awoken = true;
			if (component is MonoBehaviour)
			{
				CallMessage(component, "Awake");
			}
		}

		internal static void AwakeSubtree(GameObject gameObject)
		{
			if (holdAwake > 0 || !gameObject.activeInHierarchy)
			{
				return;
			}
			foreach (Component component in gameObject.components.ToArray())
			{
				AwakeComponent(component);
			}
			foreach (Transform child in gameObject.transform.children.ToArray())
			{
				AwakeSubtree(child.gameObject);
			}
		}

		/// <summary>
		/// The message method of that name (any access), the most derived declaration first, so a method
		/// hidden in a derived class wins and a base's private one runs only if the derived has none.
		/// </summary>
		internal static MethodInfo FindMessage(Type type, string name)
		{
			Dictionary<string, MethodInfo> byName;
			if (!messages.TryGetValue(type, out byName))
			{
				byName = new Dictionary<string, MethodInfo>();
				messages[type] = byName;
			}
			MethodInfo method;
			if (!byName.TryGetValue(name, out method))
			{
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && method == null; t = t.BaseType)
				{
					method = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				}
				byName[name] = method;
			}
			return method;
		}

		internal static void CallMessage(Component component, string name)
		{
			MethodInfo method = FindMessage(component.GetType(), name);
			if (method == null)
			{
				return;
			}
			try
			{
				method.Invoke(component, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}

		static bool Runs(Component component)
		{
			if (component.destroyed || !component.awoken || component.owner == null || !component.owner.activeInHierarchy)
			{
				return false;
			}
			var behaviour = component as Behaviour;
			return behaviour == null || behaviour.enabled;
		}

		// ---- destruction ----

		internal static void QueueDestroy(Object obj)
		{
			if (!destroyQueue.Contains(obj))
			{
				destroyQueue.Add(obj);
			}
		}

		internal static void ProcessDestroyQueue()
		{
			for (int pass = 0; pass < 100 && destroyQueue.Count > 0; pass++)
			{
				Object[] queued = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object obj in queued)
				{
					DestroyNow(obj);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj))
			{
				return;
			}
			var gameObject = obj as GameObject;
			var component = obj as Component;
			if (gameObject != null)
			{
				DestroyGameObject(gameObject);
			}
			else if (component != null)
			{
				if (component is Transform)
				{
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					return;
				}
				if (component is MonoBehaviour && component.awoken)
				{
					CallMessage(component, "OnDestroy");
				}
				if (component.owner != null)
				{
					component.owner.components.Remove(component);
				}
				components.Remove(component);
				component.destroyed = true;
			}
			else
			{
				obj.destroyed = true;
			}
		}

		static void DestroyGameObject(GameObject gameObject)
		{
			var all = new List<GameObject>();
			CollectSubtree(gameObject, all);
			foreach (GameObject each in all)
			{
				foreach (Component component in each.components.ToArray())
				{
					if (component is MonoBehaviour && component.awoken && !component.destroyed)
					{
						CallMessage(component, "OnDestroy");
					}
				}
			}
			if (gameObject.destroyed)
			{
				return;
			}
			Detach(gameObject);
			var gone = new HashSet<Component>(ReferenceEqualityComparer.Instance);
			foreach (GameObject each in all)
			{
				each.destroyed = true;
				foreach (Component component in each.components)
				{
					component.destroyed = true;
					gone.Add(component);
				}
			}
			components.RemoveAll(c => gone.Contains(c));
		}

		// ---- scenes ----

		internal static void UnloadScene(SceneData scene)
		{
			foreach (GameObject root in scene.roots.ToArray())
			{
				DestroyNow(root);
			}
			scene.isLoaded = false;
			scenes.Remove(scene);
			if (_active == scene)
			{
				_active = null;
			}
		}

		internal static SceneData LoadScene(string name)
		{
			SceneData scene = NewScene(name);
			if (_active == null)
			{
				_active = scene;
			}
			Type type = SceneContent.FindComponentType(name);
			if (type == null)
			{
				Debug.LogWarning("Scene " + name + ": no component class of that name, so the scene holds an empty object.");
			}
			SceneContent.CreateObject(scene, name, type == null ? new Type[0] : new[] { type });
			return scene;
		}

		// ---- frames ----

		/// <summary>
		/// Runs the action when the next frame starts, with the async operations that finish then, as a
		/// plug-in answers after the call returns.
		/// </summary>
		internal static void RunNextFrame(Action action)
		{
			AsyncOperation operation = new AsyncOperation();
			operation.completed += delegate (AsyncOperation done)
			{
				action();
			};
		}

		internal static void Frame()
		{
			Input.NextFrame();

			AsyncOperation[] due = pendingOps.ToArray();
			pendingOps.Clear();
			foreach (AsyncOperation operation in due)
			{
				operation.Complete();
			}

			for (int pass = 0; pass < 100; pass++)
			{
				List<Component> starting = components.Where(c => c is MonoBehaviour && !c.started && Runs(c)).ToList();
				if (starting.Count == 0)
				{
					break;
				}
				foreach (Component component in starting)
				{
					if (!component.started && Runs(component))
					{
						component.started = true;
						CallMessage(component, "Start");
					}
				}
			}

			List<Component> updating = components.Where(c => c.started && FindMessage(c.GetType(), "Update") != null).ToList();
			foreach (Component component in updating)
			{
				if (Runs(component))
				{
					CallMessage(component, "Update");
				}
			}

			ProcessDestroyQueue();
			frameCount++;
		}

		internal static void Reset()
		{
			for (int pass = 0; pass < 3; pass++)
			{
				destroyQueue.Clear();
				pendingOps.Clear();
				foreach (SceneData scene in scenes.ToArray())
				{
					UnloadScene(scene);
				}
				if (_dontDestroyScene != null)
				{
					foreach (GameObject root in _dontDestroyScene.roots.ToArray())
					{
						DestroyNow(root);
					}
				}
				foreach (GameObject asset in assetObjects.ToArray())
				{
					DestroyNow(asset);
				}
			}
			destroyQueue.Clear();
			pendingOps.Clear();
			scenes.Clear();
			assetObjects.Clear();
			components.Clear();
			_active = null;
			_dontDestroyScene = null;
			holdAwake = 0;
			frameCount = 0;
			AssetBundle.ResetAll();
			Resources.ResetAll();
			Input.ResetAll();
			Camera.ResetAll();
		}
	}
}
