// Stand-in for UnityEngine.Debug: each log is one line on standard output, warnings and errors prefixed
// ("Warning: ", "Error: ").
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(Text(message));
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + Text(message));
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + Text(message));
		}

		/// <summary>One line: the exception's class and message, and where it was thrown.</summary>
		public static void LogException(Exception exception)
		{
			string where = "";
			if (exception.StackTrace != null)
			{
				string first = exception.StackTrace.Split('\n')[0].Trim();
				where = " (" + (first.StartsWith("at ", StringComparison.Ordinal) ? first.Substring(3) : first) + ")";
			}
			Console.WriteLine("Error: " + exception.GetType().FullName + ": " + exception.Message + where);
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}
	}
}
