// Stand-in for Unity's engine (UnityEngine): input, screen, application and the console log. The host program sets
// the keys held, the mouse and the screen size.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class HideInInspector : Attribute
	{
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("error: " + message); }
	}

	public static class Input
	{
		private static readonly HashSet<string> _held = new HashSet<string>();

		public static Vector3 mousePosition;
		public static bool GetKey(string name) { return _held.Contains(name); }

		// for the host
		public static void SetKey(string name, bool held)
		{
			if( held ) _held.Add(name); else _held.Remove(name);
		}
	}

	public static class Screen
	{
		public static bool showCursor = true;
		public static int width = 1280;
		public static int height = 800;
	}

	public static class Application
	{
		public static bool runInBackground;
		// the running program's folder
		public static string dataPath { get { return Path.GetDirectoryName(AppContext.BaseDirectory); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
	}
}
