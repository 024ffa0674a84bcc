// Stand-in for UnityEngine.Object: names, the destroyed-is-null comparison, Destroy (at the end of
// the frame), DontDestroyOnLoad and Instantiate (clones a hierarchy, remapping references into it).
using System;

namespace UnityEngine
{
	public class Object
	{
		string _name = "";
		internal bool destroyed;

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName()
		{
			return _name;
		}

		internal virtual void SetName(string value)
		{
			_name = value ?? "";
		}

		/// <summary>True when the reference is null or the object was destroyed, as Unity's == null.</summary>
		internal static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a);
			bool bNull = IsNull(b);
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		internal Object ShallowCopy()
		{
			return (Object)MemberwiseClone();
		}

		public override bool Equals(object other)
		{
			if (other is Object)
			{
				return this == (Object)other;
			}
			return other == null && IsNull(this);
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		/// <summary>Destroys a GameObject (with its children) or a component at the end of the frame.</summary>
		public static void Destroy(Object obj)
		{
			if (IsNull(obj))
			{
				return;
			}
			World.QueueDestroy(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			if (IsNull(target))
			{
				return;
			}
			GameObject gameObject = target as GameObject;
			if (gameObject == null && target is Component)
			{
				gameObject = ((Component)target).gameObject;
			}
			if (gameObject != null)
			{
				World.MoveToDontDestroyOnLoad(gameObject);
			}
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			if (IsNull(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			return (T)Cloner.Clone(original);
		}
	}
}
