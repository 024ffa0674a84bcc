// Part of the engine stand-in (no Unity counterpart): it supplies the content of the unwritten scenes
// and prefabs, filling inspector fields as Unity's serializer would and adding placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
	internal static class SceneContent
	{
		/// <summary>
		/// How deep placeholders for object fields go (fields of placeholders' components, ...). A field
		/// whose class is that of a component being filled gets that component (a back reference), so
		/// the limit only guards against long chains.
		/// </summary>
		const int MaxObjectDepth = 8;
		/// <summary>How deep [Serializable] classes nest, as Unity's own limit.</summary>
		const int MaxDataDepth = 10;

		static readonly Dictionary<Type, List<FieldInfo>> serializedFields = new Dictionary<Type, List<FieldInfo>>();
		static readonly Dictionary<Type, Type> concreteTypes = new Dictionary<Type, Type>();
		static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();
		/// <summary>The components being filled, outermost first.</summary>
		static readonly List<Component> filling = new List<Component>();

		/// <summary>A root object in the scene holding the components, filled as scene content, then awoken.</summary>
		internal static GameObject CreateObject(SceneData scene, string name, Type[] types)
		{
			GameObject gameObject;
			World.holdAwake++;
			try
			{
				gameObject = new GameObject(name, scene, false);
				foreach (Type type in types)
				{
					AddFilled(gameObject, type, 0);
				}
			}
			finally
			{
				World.holdAwake--;
			}
			World.AwakeSubtree(gameObject);
			return gameObject;
		}

		/// <summary>
		/// GetComponent of a class the object lacks: adds one as the scene or prefab would have held it.
		/// Abstract classes are made concrete only for the stand-in's own (engine and UI) classes.
		/// </summary>
		internal static Component AddMissing(GameObject gameObject, Type type)
		{
			if (gameObject.destroyed || type == null || !typeof(Component).IsAssignableFrom(type) || IsCore(type))
			{
				return null;
			}
			Type concrete = type.IsAbstract ? (type.Assembly == typeof(Object).Assembly ? ConcreteType(type) : null) : type;
			if (concrete == null)
			{
				return null;
			}
			Component component;
			World.holdAwake++;
			try
			{
				component = AddFilled(gameObject, concrete, 0);
			}
			finally
			{
				World.holdAwake--;
			}
			World.AwakeSubtree(gameObject);
			return component;
		}

		static bool IsCore(Type type)
		{
			return type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour) || type == typeof(Object) || type == typeof(ScriptableObject);
		}

		internal static Component AddFilled(GameObject gameObject, Type type, int depth)
		{
			foreach (Type required in World.RequiredTypes(type))
			{
				if (gameObject.FindComponent(required) == null)
				{
					Type concrete = ConcreteType(required);
					if (concrete != null)
					{
						AddFilled(gameObject, concrete, depth);
					}
				}
			}
			Component component = World.AddComponent(gameObject, type, false);
			if (component != null && !(component is Transform))
			{
				filling.Add(component);
				try
				{
					Fill(component, gameObject, depth);
				}
				finally
				{
					filling.RemoveAt(filling.Count - 1);
				}
			}
			return component;
		}

		/// <summary>Fills the unset serialized fields of a component, asset or [Serializable] object.</summary>
		internal static void Fill(object target, GameObject owner, int depth)
		{
			foreach (FieldInfo field in SerializedFields(target.GetType()))
			{
				if (field.GetValue(target) != null)
				{
					continue;
				}
				object value = Make(field.FieldType, field.Name, owner, depth, field.IsDefined(typeof(HideInInspector), true));
				if (value != null)
				{
					field.SetValue(target, value);
				}
			}
		}

		/// <summary>Public or [SerializeField] instance fields, not [NonSerialized], readonly or const.</summary>
		internal static List<FieldInfo> SerializedFields(Type type)
		{
			List<FieldInfo> fields;
			if (serializedFields.TryGetValue(type, out fields))
			{
				return fields;
			}
			fields = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && !IsCore(t); t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false))
					{
						continue;
					}
					if (field.IsPublic || field.IsDefined(typeof(SerializeField), true))
					{
						fields.Add(field);
					}
				}
			}
			serializedFields[type] = fields;
			return fields;
		}

		static object Make(Type type, string name, GameObject owner, int depth, bool hidden)
		{
			if (type == typeof(string))
			{
				return "";
			}
			if (type.IsArray)
			{
				Type element = type.GetElementType();
				return type.GetArrayRank() == 1 && IsElementType(element) ? Array.CreateInstance(element, 0) : null;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsElementType(type.GetGenericArguments()[0]) ? Activator.CreateInstance(type) : null;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				if (hidden || depth >= MaxObjectDepth)
				{
					return null;
				}
				if (type == typeof(GameObject))
				{
					return owner == null ? null : Placeholder(name, owner);
				}
				if (typeof(Component).IsAssignableFrom(type))
				{
					Type concrete = type.IsAbstract ? (type.Assembly == typeof(Object).Assembly ? ConcreteType(type) : null) : type;
					if (owner == null || concrete == null || IsCore(concrete))
					{
						return null;
					}
					for (int i = filling.Count - 1; i >= 0; i--)
					{
						if (type.IsInstanceOfType(filling[i]))
						{
							return filling[i];
						}
					}
					GameObject placeholder = Placeholder(name, owner);
					if (typeof(Transform).IsAssignableFrom(concrete))
					{
						return placeholder.transform;
					}
					return AddFilled(placeholder, concrete, depth + 1);
				}
				return CreateAsset(type, name, depth + 1);
			}
			if (IsSerializableClass(type) && depth < MaxDataDepth)
			{
				object instance = New(type);
				if (instance != null)
				{
					Fill(instance, owner, depth + 1);
				}
				return instance;
			}
			return null;
		}

		/// <summary>
		/// A blank object named after the field, held in a panel of its own under the owner (a scene nests
		/// its elements, and the game hides an element's parent to hide the element), or, for a prefab
		/// field, an object outside every scene (not updated, not found) that Instantiate copies into the scene.
		/// </summary>
		static GameObject Placeholder(string name, GameObject owner)
		{
			if (name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return new GameObject(name, null, true);
			}
			return World.NewChild(name, World.NewChild(name + "Panel", owner));
		}

		/// <summary>A blank asset of the type (a concrete one for an abstract stand-in class) with that name.</summary>
		internal static Object CreateAsset(Type type, string name, int depth)
		{
			Type concrete = type.IsAbstract ? ConcreteType(type) : type;
			if (concrete == null || concrete == typeof(Object) || typeof(Component).IsAssignableFrom(concrete) || concrete == typeof(GameObject))
			{
				return null;
			}
			var asset = (Object)Activator.CreateInstance(concrete, true);
			asset.name = name;
			if (asset is ScriptableObject)
			{
				Fill(asset, null, depth);
			}
			return asset;
		}

		static bool IsElementType(Type type)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
			{
				return true;
			}
			if (type.IsValueType)
			{
				return !type.IsGenericType;
			}
			return IsSerializableClass(type);
		}

		internal static bool IsSerializableClass(Type type)
		{
			if (type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters && typeof(UnityEventBase).IsAssignableFrom(type))
			{
				return true;
			}
			if (!type.IsClass || type.IsAbstract || type.IsGenericType || typeof(Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type))
			{
				return false;
			}
			if (type.Assembly == typeof(object).Assembly || (type.Namespace ?? "").StartsWith("System", StringComparison.Ordinal))
			{
				return false;
			}
			return type.IsDefined(typeof(SerializableAttribute), false);
		}

		internal static object New(Type type)
		{
			try
			{
				return Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			}
		}

		/// <summary>
		/// The type itself, or for an abstract class a concrete subclass: the stand-in's UI variant
		/// (…UGUI) first, then one from the same assembly, the nearest in the hierarchy.
		/// </summary>
		internal static Type ConcreteType(Type type)
		{
			if (!type.IsAbstract && !type.IsInterface)
			{
				return type;
			}
			Type found;
			if (concreteTypes.TryGetValue(type, out found))
			{
				return found;
			}
			found = AllTypes()
				.Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && type.IsAssignableFrom(t))
				.OrderByDescending(t => t.Name.EndsWith("UGUI", StringComparison.Ordinal))
				.ThenByDescending(t => t.Assembly == type.Assembly)
				.ThenBy(t => Distance(t, type))
				.ThenBy(t => t.FullName, StringComparer.Ordinal)
				.FirstOrDefault();
			concreteTypes[type] = found;
			return found;
		}

		static int Distance(Type from, Type to)
		{
			int distance = 0;
			for (Type t = from; t != null && t != to; t = t.BaseType)
			{
				distance++;
			}
			return distance;
		}

		/// <summary>The component class with that simple name among all loaded assemblies (the game's first).</summary>
		internal static Type FindComponentType(string name)
		{
			Type found;
			if (componentTypes.TryGetValue(name, out found))
			{
				return found;
			}
			found = AllTypes()
				.Where(t => t.Name == name && !t.IsAbstract && typeof(Component).IsAssignableFrom(t))
				.OrderBy(t => t.Assembly == typeof(Object).Assembly)
				.FirstOrDefault();
			if (found != null)
			{
				componentTypes[name] = found;
			}
			return found;
		}

		static IEnumerable<Type> AllTypes()
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (assembly.IsDynamic)
				{
					continue;
				}
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types.Where(t => t != null).ToArray();
				}
				foreach (Type type in types)
				{
					yield return type;
				}
			}
		}
	}
}
