// Stand-in for UnityEngine.Input: no touches; the keys the start presses (StandIn.PressKey) are down on
// the next frame and up on the frame after.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly List<KeyCode> pressed = new List<KeyCode>();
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
			held.UnionWith(pressed);
			pressed.Clear();
		}

		internal static void ResetAll()
		{
			pressed.Clear();
			held.Clear();
			up.Clear();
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
		Ended
	}

	public enum KeyCode
	{
		Escape = 27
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
