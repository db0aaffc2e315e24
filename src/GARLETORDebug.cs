/*
 * Wraps Unity's Debug logging and asserts. Plain overloads forward straight to Debug. Filtered
 * overloads read a bitmask stored under the PlayerPrefs key "DebugLogFlags" and log only when it
 * shares a bit with the caller's filter, prefixing the filter name. Asserts log a stack trace and
 * pause the Editor.
 */
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

/// <summary>
/// Every method is Conditional, so calls vanish entirely, arguments included, unless
/// GARLETOR_DEBUG_BUILD is defined.
/// </summary>
public class GARLETORDebug
{
	[Conditional("GARLETOR_DEBUG_BUILD")]
	public static void Log(object message)
	{
		Debug.Log(message);
	}

	[Conditional("GARLETOR_DEBUG_BUILD")]
	public static void Log(object message, Object context)
	{
		Debug.Log(message, context);
	}

	[Conditional("GARLETOR_DEBUG_BUILD")]
	public static void Log(DebugLogFilter.Flags filter, object message)
	{
		// Starts at zero, so while the key is absent every filtered message is dropped.
		DebugLogFilter.Flags filterFlags = 0;
		if ( PlayerPrefs.HasKey("DebugLogFlags") ) {
			// Read on each call rather than cached, so a changed stored int applies to the next
			// log.
			filterFlags = (DebugLogFilter.Flags)PlayerPrefs.GetInt("DebugLogFlags");
		}

		// Any shared bit passes: stored 5 with filter 4 logs, but with filter 2 it does not.
		if ( (filterFlags & filter) != 0 ) {
			// Output reads "[<filter name>] : <message>", and a null message formats as empty.
			Debug.Log(string.Format("[{0}] : {1}", filter.ToString(), message));
		}
	}

	[Conditional("GARLETOR_DEBUG_BUILD")]
	public static void Log(DebugLogFilter.Flags filter, object message, Object context)
	{
		DebugLogFilter.Flags filterFlags = 0;
		if ( PlayerPrefs.HasKey("DebugLogFlags") ) {
			filterFlags = (DebugLogFilter.Flags)PlayerPrefs.GetInt("DebugLogFlags");
		}

		if ( (filterFlags & filter) != 0 ) {
			Debug.Log(string.Format("[{0}] : {1}", filter.ToString(), message), context);
		}
	}

	[Conditional("GARLETOR_DEBUG_BUILD")]
	public static void LogWarning(object message)
	{
		Debug.LogWarning(message);
	}

	[Conditional("GARLETOR_DEBUG_BUILD")]
	public static void LogWarning(object message, Object context)
	{
		Debug.LogWarning(message, context);
	}

	[Conditional("GARLETOR_DEBUG_BUILD")]
	public static void LogWarning(DebugLogFilter.Flags filter, object message)
	{
		DebugLogFilter.Flags filterFlags = 0;
		if ( PlayerPrefs.HasKey("DebugLogFlags") ) {
			filterFlags = (DebugLogFilter.Flags)PlayerPrefs.GetInt("DebugLogFlags");
		}

		// Warnings check the same stored mask as Log; there is no separate warning mask.
		if ( (filterFlags & filter) != 0 ) {
			Debug.LogWarning(string.Format("[{0}] : {1}", filter.ToString(), message));
		}
	}

	[Conditional("GARLETOR_DEBUG_BUILD")]
	public static void LogWarning(DebugLogFilter.Flags filter, object message, Object context)
	{
		DebugLogFilter.Flags filterFlags = 0;
		if ( PlayerPrefs.HasKey("DebugLogFlags") ) {
			filterFlags = (DebugLogFilter.Flags)PlayerPrefs.GetInt("DebugLogFlags");
		}

		if ( (filterFlags & filter) != 0 ) {
			Debug.LogWarning(string.Format("[{0}] : {1}", filter.ToString(), message), context);
		}
	}

	[Conditional("GARLETOR_DEBUG_BUILD")]
	public static void LogError(object message)
	{
		Debug.LogError(message);
	}

	[Conditional("GARLETOR_DEBUG_BUILD")]
	public static void LogError(object message, Object context)
	{
		Debug.LogError(message, context);
	}

	[Conditional("GARLETOR_DEBUG_BUILD")]
	public static void Assert(bool condition)
	{
		if ( !condition ) {
			// The stack trace is appended because the fixed text alone does not say which assert
			// failed.
			Debug.LogError("ASSERT FAILED\n" + StackTraceUtility.ExtractStackTrace());
			// Pauses the Editor so the failing state can be inspected, but execution still
			// continues past this call.
			Debug.Break();
		}
	}

	[Conditional("GARLETOR_DEBUG_BUILD")]
	public static void Assert(bool condition, string message)
	{
		if ( !condition ) {
			// A null message concatenates as empty, giving "ASSERT FAILED: " followed by the
			// trace.
			Debug.LogError("ASSERT FAILED: " + message + "\n" + StackTraceUtility.ExtractStackTrace());
			Debug.Break();
		}
	}
}
