// Stand-in for UnityEngine's SpriteRenderer, AudioSource, Animator, Collider and BoxCollider: they keep
// the values set on them and draw, play or simulate nothing.
namespace UnityEngine
{
	public class SpriteRenderer : Component
	{
		Sprite _sprite;
		Color _color = Color.white;

		public Sprite sprite
		{
			get { return _sprite; }
			set { _sprite = value; }
		}

		public Color color
		{
			get { return _color; }
			set { _color = value; }
		}
	}

	public class AudioSource : Behaviour
	{
		AudioClip _clip;
		AudioClip _lastPlayed;
		float _volume = 1f;
		bool _loop;

		public AudioClip clip
		{
			get { return _clip; }
			set { _clip = value; }
		}

		public float volume
		{
			get { return _volume; }
			set { _volume = value; }
		}

		public bool loop
		{
			get { return _loop; }
			set { _loop = value; }
		}

		public void Play()
		{
			_lastPlayed = _clip;
		}

		public void PlayOneShot(AudioClip clip)
		{
			_lastPlayed = clip;
		}
	}

	public class Animator : Behaviour
	{
		string _state = "";

		/// <summary>A trigger moves to the state of that name here (there is no controller).</summary>
		public void SetTrigger(string name)
		{
			_state = name;
		}

		public void Play(string stateName)
		{
			_state = stateName;
		}

		public void Rebind()
		{
			_state = "";
		}
	}

	public class Collider : Component
	{
		bool _enabled = true;
		bool _isTrigger;

		public bool enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		public bool isTrigger
		{
			get { return _isTrigger; }
			set { _isTrigger = value; }
		}
	}

	public class BoxCollider : Collider
	{
		Vector3 _center = Vector3.zero;
		Vector3 _size = Vector3.one;

		public Vector3 center
		{
			get { return _center; }
			set { _center = value; }
		}

		public Vector3 size
		{
			get { return _size; }
			set { _size = value; }
		}
	}
}
