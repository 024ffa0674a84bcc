// Part of the engine stand-in (no Unity counterpart): Object.Instantiate's copy. A GameObject is copied
// with its children and components; serialized fields are copied, and references into the copied
// hierarchy point at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Dictionary<Type, List<FieldInfo>> copiedFields = new Dictionary<Type, List<FieldInfo>>();

		internal static Object Clone(Object original)
		{
			var gameObject = original as GameObject;
			var component = original as Component;
			if (gameObject == null && component == null)
			{
				Object copy = original.ShallowCopy();
				copy.destroyed = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject source = gameObject ?? component.gameObject;
			var map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
			GameObject clone;
			World.holdAwake++;
			try
			{
				clone = CopyHierarchy(source, null, map);
				clone.name = source.name + "(Clone)";
				foreach (KeyValuePair<Object, Object> pair in map)
				{
					var from = pair.Key as Component;
					if (from != null && !(from is Transform))
					{
						CopyFields(from, pair.Value, map, 0);
					}
				}
			}
			finally
			{
				World.holdAwake--;
			}
			World.AwakeSubtree(clone);
			return gameObject != null ? (Object)clone : map[component];
		}

		static GameObject CopyHierarchy(GameObject source, GameObject parent, Dictionary<Object, Object> map)
		{
			GameObject copy = parent == null ? new GameObject(source.name, World.ActiveScene, false) : World.NewChild(source.name, parent);
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.CopyValuesFrom(source.transform);
			var sourceRect = source.transform as RectTransform;
			var copyRect = copy.transform as RectTransform;
			if (sourceRect != null && copyRect != null)
			{
				copyRect.CopyAnchorsFrom(sourceRect);
			}
			copy.isFindPlaceholder = source.isFindPlaceholder;
			foreach (Component component in source.components)
			{
				if (component is Transform)
				{
					continue;
				}
				var componentCopy = (Component)SceneContent.New(component.GetType());
				World.Attach(copy, componentCopy);
				var behaviour = component as Behaviour;
				if (behaviour != null)
				{
					((Behaviour)componentCopy).enabled = behaviour.enabled;
				}
				map[component] = componentCopy;
			}
			foreach (Transform child in source.transform.children)
			{
				CopyHierarchy(child.gameObject, copy, map);
			}
			copy.SetActive(source.activeSelf);
			return copy;
		}

		/// <summary>
		/// The fields Instantiate copies: the serialized ones of the game's classes, and every field but
		/// delegates and [NonSerialized] ones of the stand-in's own classes (their state is the engine's).
		/// </summary>
		static List<FieldInfo> CopiedFields(Type type)
		{
			List<FieldInfo> fields;
			if (copiedFields.TryGetValue(type, out fields))
			{
				return fields;
			}
			fields = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				bool standIn = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo field in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					if (field.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(field.FieldType))
					{
						continue;
					}
					if (standIn || (!field.IsInitOnly && (field.IsPublic || field.IsDefined(typeof(SerializeField), true)) && IsSerializedType(field.FieldType)))
					{
						fields.Add(field);
					}
				}
			}
			copiedFields[type] = fields;
			return fields;
		}

		static bool IsSerializedType(Type type)
		{
			if (type.IsArray)
			{
				return type.GetArrayRank() == 1 && IsSerializedElement(type.GetElementType());
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsSerializedElement(type.GetGenericArguments()[0]);
			}
			return IsSerializedElement(type);
		}

		static bool IsSerializedElement(Type type)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || typeof(Object).IsAssignableFrom(type))
			{
				return true;
			}
			if (type.IsValueType)
			{
				return !type.IsGenericType;
			}
			return SceneContent.IsSerializableClass(type);
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			foreach (FieldInfo field in CopiedFields(from.GetType()))
			{
				field.SetValue(to, CopyValue(field.GetValue(from), map, depth));
			}
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			// A null field stays null in the copy, while Unity's serializer has no null for lists,
			// arrays or custom serializable classes and gives the copy a new, empty instance
			// instead.
			if (value == null)
			{
				return null;
			}
			var obj = value as Object;
			if (obj != null)
			{
				Object mapped;
				return map.TryGetValue(obj, out mapped) ? mapped : obj;
			}
			Type type = value.GetType();
			if (type.IsValueType || value is string || depth > 10)
			{
				return value;
			}
			var array = value as Array;
			if (array != null)
			{
				if (array.Rank != 1)
				{
					return value;
				}
				Array arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					arrayCopy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				}
				return arrayCopy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					list.Add(CopyValue(item, map, depth + 1));
				}
				return list;
			}
			if (SceneContent.IsSerializableClass(type))
			{
				object copy = SceneContent.New(type);
				CopyFields(value, copy, map, depth + 1);
				return copy;
			}
			return value;
		}

		sealed class ReferenceComparer : IEqualityComparer<Object>
		{
			internal static readonly ReferenceComparer Instance = new ReferenceComparer();

			public bool Equals(Object a, Object b)
			{
				return ReferenceEquals(a, b);
			}

			public int GetHashCode(Object o)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
			}
		}
	}
}
