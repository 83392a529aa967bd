using UnityEngine;

/// Game log lines, written to the engine's console.
public static class Log
{
	public static void Add(string message) { Debug.Log(message); }
	public static void Warning(string message) { Debug.LogWarning(message); }
}
