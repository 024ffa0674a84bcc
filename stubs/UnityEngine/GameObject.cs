// Stand-in for UnityEngine.GameObject: name, active state, place in the hierarchy and scene, and its
// components. Lookups of a component class the object lacks add one filled as scene content.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal SceneData sceneData;
		internal bool isAsset;
		internal bool isFindPlaceholder;
		bool _activeSelf = true;
		Transform _transform;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, World.ActiveScene, false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type type in components)
			{
				AddComponent(type);
			}
		}

		/// <summary>A root object in the given scene, or a prefab-like asset outside every scene.</summary>
		internal GameObject(string name, SceneData scene, bool asset)
		{
			this.name = name;
			isAsset = asset;
			// Every object gets a RectTransform here, whereas Unity gives a new object a plain
			// Transform.
			_transform = new RectTransform();
			World.Attach(this, _transform);
			if (asset)
			{
				World.assetObjects.Add(this);
			}
			else
			{
				sceneData = scene;
				scene.roots.Add(this);
			}
		}

		public Transform transform
		{
			get { return _transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Scene scene
		{
			get { return new Scene(sceneData); }
		}

		public bool activeSelf
		{
			get { return _activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!_activeSelf || destroyed)
				{
					return false;
				}
				Transform parent = _transform.parent;
				return parent == null ? !isAsset : parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value)
			{
				return;
			}
			_activeSelf = value;
			// Deactivating only clears the flag, and activating calls no OnEnable; Unity calls
			// OnDisable and OnEnable.
			if (value)
			{
				World.AwakeSubtree(this);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			return World.AddComponent(this, componentType, true);
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		/// <summary>
		/// Unity returns null for a missing component, while this stub adds one filled as scene
		/// content.
		/// </summary>
		public Component GetComponent(Type type)
		{
			Component found = FindComponent(type);
			if (found == null)
			{
				found = SceneContent.AddMissing(this, type);
			}
			return found;
		}

		internal Component FindComponent(Type type)
		{
			foreach (Component component in components)
			{
				if (type.IsInstanceOfType(component))
				{
					return component;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			var found = new List<T>();
			foreach (Component component in components)
			{
				if (component is T)
				{
					found.Add((T)(object)component);
				}
			}
			return found.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)GetComponentInChildren(typeof(T));
		}

		/// <summary>
		/// Unity searches only active objects and returns null when nothing matches; here inactive
		/// objects are searched next and a missing component is then added.
		/// </summary>
		public Component GetComponentInChildren(Type type)
		{
			var all = new List<GameObject>();
			World.CollectSubtree(this, all);
			foreach (bool activeOnly in new[] { true, false })
			{
				foreach (GameObject gameObject in all)
				{
					if (activeOnly && !gameObject.activeInHierarchy)
					{
						continue;
					}
					Component found = gameObject.FindComponent(type);
					if (found != null)
					{
						return found;
					}
				}
			}
			return SceneContent.AddMissing(this, type);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var all = new List<GameObject>();
			World.CollectSubtree(this, all);
			var found = new List<T>();
			foreach (GameObject gameObject in all)
			{
				if (!includeInactive && !gameObject.activeInHierarchy)
				{
					continue;
				}
				foreach (Component component in gameObject.components)
				{
					if (component is T)
					{
						found.Add((T)(object)component);
					}
				}
			}
			return found.ToArray();
		}

		/// <summary>
		/// The active object of that name; when there is none, a placeholder standing for the scene's
		/// object, made in the topmost scene.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject gameObject in World.AllSceneObjects())
			{
				if (gameObject.name == name && gameObject.activeInHierarchy)
				{
					return gameObject;
				}
			}
			// Unity returns null when no active object has the name; here a new placeholder root
			// is returned.
			var placeholder = new GameObject(name, World.TopScene, false);
			placeholder.isFindPlaceholder = true;
			return placeholder;
		}
	}
}
