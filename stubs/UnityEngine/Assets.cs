// Stand-in for UnityEngine's asset classes: Sprite, AudioClip, TextAsset (its text) and ScriptableObject.
// Blank: a name and nothing to draw or hear.
namespace UnityEngine
{
	public class Sprite : Object
	{
		/// <summary>A blank sprite covers one unit square.</summary>
		public Bounds bounds
		{
			get { return new Bounds(Vector3.zero, new Vector3(1f, 1f, 0f)); }
		}
	}

	public class AudioClip : Object
	{
	}

	public class TextAsset : Object
	{
		string _text = "";

		public string text
		{
			get { return _text; }
		}

		internal void SetText(string value)
		{
			_text = value ?? "";
		}
	}

	public class ScriptableObject : Object
	{
	}
}
