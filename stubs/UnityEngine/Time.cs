// Stand-in for UnityEngine.Time: game time advances a fixed 1/30 s per frame run by StandIn.
namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime
		{
			get { return (float)World.FrameTime; }
		}

		public static float time
		{
			get { return (float)World.Time; }
		}

		/// <summary>The frames' time too, so runs are repeatable.</summary>
		public static float realtimeSinceStartup
		{
			get { return (float)World.Time; }
		}
	}
}
