// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: the link to the owning object and
// the lifecycle state (Awake, Start, Update and OnDestroy are found by reflection and run by World).
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject owner;
		internal bool awoken;
		internal bool started;

		public GameObject gameObject
		{
			get { return owner; }
		}

		public Transform transform
		{
			get { return owner == null ? null : owner.transform; }
		}

		internal override string GetName()
		{
			return owner == null ? base.GetName() : owner.name;
		}

		internal override void SetName(string value)
		{
			if (owner == null)
			{
				base.SetName(value);
			}
			else
			{
				owner.name = value;
			}
		}

		public T GetComponent<T>()
		{
			return owner == null ? default(T) : owner.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return owner == null ? default(T) : owner.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return owner == null ? new T[0] : owner.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return owner == null ? new T[0] : owner.GetComponentsInChildren<T>(includeInactive);
		}
	}

	public class Behaviour : Component
	{
		bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
	}
}
