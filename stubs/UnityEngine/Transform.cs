// Stand-in for UnityEngine.Transform and RectTransform: the hierarchy (parent, children, Find,
// SetParent) and the position and scale values.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 _localPosition = Vector3.zero;
		Vector3 _localScale = Vector3.one;

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentTransform != null)
				{
					t = t.parentTransform;
				}
				return t;
			}
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			// An index outside 0..childCount-1 throws the list's ArgumentOutOfRangeException here,
			// while Unity throws a UnityException saying the child is out of bounds.
			return children[index];
		}

		public void SetParent(Transform newParent)
		{
			SetParent(newParent, true);
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if (ReferenceEquals(newParent, parentTransform))
			{
				return;
			}
			for (Transform t = newParent; t != null; t = t.parentTransform)
			{
				if (ReferenceEquals(t, this))
				{
					Debug.LogError("Cannot make " + name + " a child of itself or of its own child.");
					return;
				}
			}
			Vector3 worldPosition = position;
			Vector3 worldScale = lossyScale;
			World.Reparent(gameObject, newParent);
			if (worldPositionStays)
			{
				if (newParent == null)
				{
					_localPosition = worldPosition;
					_localScale = worldScale;
				}
				else
				{
					Vector3 parentScale = newParent.lossyScale;
					Vector3 offset = worldPosition - newParent.position;
					_localPosition = new Vector3(Divide(offset.x, parentScale.x), Divide(offset.y, parentScale.y), Divide(offset.z, parentScale.z));
					_localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
				}
			}
		}

		static float Divide(float value, float by)
		{
			return by == 0f ? value : value / by;
		}

		/// <summary>
		/// The child of that name (a path "a/b" walks down); null when there is none, except on a
		/// placeholder for an unwritten scene object, which makes a placeholder child.
		/// </summary>
		public Transform Find(string n)
		{
			Transform current = this;
			foreach (string part in n.Split('/'))
			{
				Transform found = null;
				foreach (Transform child in current.children)
				{
					if (child.name == part)
					{
						found = child;
						break;
					}
				}
				if (found == null)
				{
					if (!current.gameObject.isFindPlaceholder)
					{
						return null;
					}
					GameObject placeholder = World.NewChild(part, current.gameObject);
					placeholder.isFindPlaceholder = true;
					found = placeholder.transform;
				}
				current = found;
			}
			return current;
		}

		public Vector3 localPosition
		{
			get { return _localPosition; }
			set { _localPosition = value; }
		}

		public Vector3 position
		{
			get
			{
				if (parentTransform == null)
				{
					return _localPosition;
				}
				Vector3 parentScale = parentTransform.lossyScale;
				// Parent rotation plays no part here: the local offset is only scaled by the
				// parents' lossyScale and added to the parent's position, whereas Unity also turns
				// it by the parents' rotation.
				return parentTransform.position + new Vector3(_localPosition.x * parentScale.x, _localPosition.y * parentScale.y, _localPosition.z * parentScale.z);
			}
			set
			{
				if (parentTransform == null)
				{
					_localPosition = value;
					return;
				}
				Vector3 parentScale = parentTransform.lossyScale;
				Vector3 offset = value - parentTransform.position;
				_localPosition = new Vector3(Divide(offset.x, parentScale.x), Divide(offset.y, parentScale.y), Divide(offset.z, parentScale.z));
			}
		}

		public Vector3 localScale
		{
			get { return _localScale; }
			set { _localScale = value; }
		}

		public Vector3 lossyScale
		{
			get
			{
				if (parentTransform == null)
				{
					return _localScale;
				}
				Vector3 parentScale = parentTransform.lossyScale;
				return new Vector3(_localScale.x * parentScale.x, _localScale.y * parentScale.y, _localScale.z * parentScale.z);
			}
		}

		internal void CopyValuesFrom(Transform other)
		{
			_localPosition = other._localPosition;
			_localScale = other._localScale;
		}
	}

	/// <summary>Every object here has a RectTransform, so UI code finds one wherever it looks.</summary>
	public class RectTransform : Transform
	{
		Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
		Vector2 _anchorMax = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMin
		{
			get { return _anchorMin; }
			set { _anchorMin = value; }
		}

		public Vector2 anchorMax
		{
			get { return _anchorMax; }
			set { _anchorMax = value; }
		}

		internal void CopyAnchorsFrom(RectTransform other)
		{
			_anchorMin = other._anchorMin;
			_anchorMax = other._anchorMax;
		}
	}
}
