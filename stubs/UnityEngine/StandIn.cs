// Part of the engine stand-in (no Unity counterpart): the driver the start and the tests call to run
// frames, press keys, make boot-scene objects and reset the world.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class StandIn
	{
		/// <summary>
		/// One frame: pending async operations finish (their completed handlers fire), Start runs for new
		/// components, Update for every active enabled one, then queued objects are destroyed; game time
		/// advances by 1/30 s.
		/// </summary>
		public static void Frame()
		{
			World.Frame();
		}

		/// <summary>Frames for that much game time (at least one).</summary>
		public static void RunSeconds(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Ceiling(seconds / World.FrameTime - 1e-4));
			for (int i = 0; i < frames; i++)
			{
				World.Frame();
			}
		}

		/// <summary>
		/// Destroys every object (OnDestroy called) and clears scenes, loaded bundles, pending operations,
		/// and input; time goes back to 0.
		/// </summary>
		public static void Reset()
		{
			World.Reset();
		}

		/// <summary>Reset, and Random reseeded so that runs repeat.</summary>
		public static void Reset(int seed)
		{
			Reset();
			Random.Seed(seed);
		}

		/// <summary>A root object in the active scene holding those components, filled as scene content (Awake called).</summary>
		public static GameObject CreateSceneObject(string name, params Type[] componentTypes)
		{
			return SceneContent.CreateObject(World.ActiveScene, name, componentTypes);
		}

		/// <summary>Input reports the key down on the next frame and up on the frame after.</summary>
		public static void PressKey(KeyCode key)
		{
			Input.Press(key);
		}

		/// <summary>The live objects of the loaded scenes (load order), then those kept across loads.</summary>
		public static IEnumerable<GameObject> AllObjects()
		{
			return World.AllSceneObjects();
		}
	}
}
