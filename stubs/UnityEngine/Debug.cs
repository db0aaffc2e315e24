// Stand-in for Unity's Debug (log lines to standard output; drawing and pausing do nothing without an editor).
using System;

namespace UnityEngine
{
	public enum LogType { Error, Warning, Log, Exception }

	public static class Debug
	{
		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			Console.Out.WriteLine(type == LogType.Log ? text : type + ": " + text);
		}

		public static void Log(object message) { Write(LogType.Log, message); }

		/// <summary>
		/// The context object is ignored here; in Unity it only links the message to that object in
		/// the editor console.
		/// </summary>
		public static void Log(object message, Object context) { Write(LogType.Log, message); }

		public static void LogWarning(object message) { Write(LogType.Warning, message); }

		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }

		public static void LogError(object message) { Write(LogType.Error, message); }

		public static void LogError(object message, Object context) { Write(LogType.Error, message); }

		public static void LogException(Exception exception) { Write(LogType.Exception, exception); }

		public static void DrawLine(Vector3 start, Vector3 end) { }

		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

		public static void Break() { }
	}

	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() { return Environment.StackTrace; }
	}
}
