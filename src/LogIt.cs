using UnityEngine;

/// <summary>
/// The game's logging front: every line names where it comes from, either a tag string or the object
/// that logs (its name and type). Warnings and errors go to the engine's matching channels; the
/// per-developer channels (Garth, Mukul, Tom) are plain logs marked with the developer's name.
/// </summary>
public static class LogIt
{
	static string Source(object context)
	{
		if (context == null) return "";
		if (context is string tag) return "[" + tag + "] ";
		Object unityObject = context as Object;
		if (!ReferenceEquals(unityObject, null)) return "[" + unityObject.name + " (" + context.GetType().Name + ")] ";
		return "[" + context.GetType().Name + "] ";
	}

	public static void Log(string message) { Debug.Log(message); }

	public static void Log(this object context, string message) { Debug.Log(Source(context) + message); }

	public static void Warn(string message) { Debug.LogWarning(message); }

	public static void Warn(object context, string message) { Debug.LogWarning(Source(context) + message); }

	public static void Error(object context, string message) { Debug.LogError(Source(context) + message); }

	public static void ErrorFormat(object context, string format, params object[] args) { Error(context, string.Format(format, args)); }

	public static void Garth(object context, string message) { Developer("Garth", context, message); }

	public static void Mukul(string message, object context = null) { Developer("Mukul", context, message); }

	public static void Tom(string message, object context = null) { Developer("Tom", context, message); }

	static void Developer(string developer, object context, string message) { Debug.Log("<" + developer + "> " + Source(context) + message); }

	public static void LogWarn(this object context, string message) { Warn(context, message); }

	public static void LogError(this object context, string message) { Error(context, message); }
}
