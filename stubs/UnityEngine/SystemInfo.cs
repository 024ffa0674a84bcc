// Stand-in for UnityEngine.SystemInfo: this machine's memory; no GPU here, so 1024 MB of graphics memory.
using System;

namespace UnityEngine
{
	public static class SystemInfo
	{
		/// <summary>In megabytes.</summary>
		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		/// <summary>In megabytes.</summary>
		public static int graphicsMemorySize
		{
			get { return 1024; }
		}
	}
}
