// Stand-in for UnityEngine.Camera, Physics, Ray and RaycastHit: a main camera that maps points but
// draws nothing, and no physics world (raycasts hit nothing).
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static Camera _main;

		/// <summary>An orthographic camera at the origin, 5 units half-height, 9:16 portrait.</summary>
		public static Camera main
		{
			get
			{
				if (_main == null)
				{
					_main = new GameObject("Main Camera").AddComponent<Camera>();
				}
				return _main;
			}
		}

		internal static void ResetAll()
		{
			_main = null;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			const float halfHeight = 5f;
			const float halfWidth = halfHeight * 9f / 16f;
			Vector3 offset = position - transform.position;
			return new Vector3(0.5f + offset.x / (2f * halfWidth), 0.5f + offset.y / (2f * halfHeight), offset.z);
		}

		/// <summary>A ray straight into the screen from the point (in pixels of a 1080x1920 screen).</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			const float halfHeight = 5f;
			const float pixelsPerUnit = 1920f / (2f * halfHeight);
			Vector3 origin = transform.position + new Vector3((position.x - 540f) / pixelsPerUnit, (position.y - 960f) / pixelsPerUnit, 0f);
			return new Ray(origin, new Vector3(0f, 0f, 1f));
		}
	}

	public struct Ray
	{
		Vector3 _origin;
		Vector3 _direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			_origin = origin;
			_direction = direction;
		}

		public Vector3 origin
		{
			get { return _origin; }
		}

		public Vector3 direction
		{
			get { return _direction; }
		}
	}

	public struct RaycastHit
	{
		Collider _collider;

		public Collider collider
		{
			get { return _collider; }
		}

		public Transform transform
		{
			get { return _collider == null ? null : _collider.transform; }
		}
	}

	/// <summary>There is no physics world: a ray hits nothing.</summary>
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = default(RaycastHit);
			return false;
		}
	}
}
