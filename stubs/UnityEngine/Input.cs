// Stand-in for UnityEngine.Input: no touches; the keys the start presses (StandIn.PressKey) are down on
// the next frame and up on the frame after.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly List<KeyCode> pressed = new List<KeyCode>();
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();

		internal static void Press(KeyCode key)
		{
			pressed.Add(key);
		}

		internal static void NextFrame()
		{
			up.Clear();
			up.UnionWith(held);
			held.Clear();
			down.Clear();
			down.UnionWith(pressed);
			held.UnionWith(pressed);
			pressed.Clear();
		}

		internal static void ResetAll()
		{
			pressed.Clear();
			down.Clear();
			held.Clear();
			up.Clear();
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return down.Contains(key);
		}

		public static bool GetKey(KeyCode key)
		{
			return held.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return up.Contains(key);
		}

		public static int touchCount
		{
			get { return 0; }
		}

		public static Touch GetTouch(int index)
		{
			throw new ArgumentException("Index out of bounds.");
		}
	}

	public struct Touch
	{
		public TouchPhase phase { get; set; }

		public Vector2 position { get; set; }
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276
	}

	/// <summary>No on-screen keyboard here: never visible, no area.</summary>
	public static class TouchScreenKeyboard
	{
		public static bool hideInput { get; set; }

		public static bool visible
		{
			get { return false; }
		}

		public static Rect area
		{
			get { return new Rect(0f, 0f, 0f, 0f); }
		}
	}
}
