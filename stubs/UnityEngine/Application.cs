// Stand-in for the Unity engine: Application (data folders, platform Android, Quit ends the host loop, scene loading by name).
using System;
using System.IO;
using System.Net.NetworkInformation;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	public sealed class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		static string dataFolder;

		internal static void SetDataPath(string folder)
		{
			dataFolder = Path.GetFullPath(folder);
			Directory.CreateDirectory(dataFolder);
			PlayerPrefs.ClearCache();
			// Native plug-ins (the Cognito bridge) find the folder in the process environment, as the OS tells them on a device.
			setenv("UNITY_PERSISTENT_DATA_PATH", dataFolder, 1);
		}

		[System.Runtime.InteropServices.DllImport("libc")]
		static extern int setenv(string name, string value, int overwrite);

		internal static void ResetState()
		{
			logMessageReceived = null;
			targetFrameRate = -1;
		}

		internal static void Log(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}

		public static string persistentDataPath
		{
			get
			{
				if (dataFolder is null) SetDataPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity-player-data"));
				return dataFolder;
			}
		}
		public static string temporaryCachePath
		{
			get { var p = Path.Combine(persistentDataPath, "Cache"); Directory.CreateDirectory(p); return p; }
		}
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

		/// <summary>
		/// Always Android in this stub, whatever machine runs it; Unity reports the platform
		/// actually running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isPlaying { get { return true; } }
		public static string unityVersion { get { return "5.4.0f3"; } }
		public static int targetFrameRate { get; set; } = -1;
		public static bool isLoadingLevel { get { return Engine.IsLoading; } }

		/// <summary>
		/// Any available network counts as local-area here, so carrier data is never reported,
		/// unlike Unity, which tells the two apart.
		/// </summary>
		public static NetworkReachability internetReachability
		{
			get { return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
		}

		public static void Quit() { Engine.RequestQuit(); }
		/// <summary>
		/// Only logs the URL; Unity opens it with the device's browser or handler.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
		public static void CaptureScreenshot(string filename, int superSize) { Debug.Log("Application.CaptureScreenshot: nothing is drawn, " + filename + " not written"); }
		public static void LoadLevel(string name) { Engine.QueueScene(name, false); }
	}

	public static class Time
	{
		public static float deltaTime { get { return Engine.DeltaTime; } }
		/// <summary>
		/// Same as deltaTime in this stub; Unity smooths it over recent frames.
		/// </summary>
		public static float smoothDeltaTime { get { return Engine.DeltaTime; } }
		public static float time { get { return (float)Engine.time; } }
		public static float realtimeSinceStartup { get { return (float)Engine.realtime; } }
		public static int frameCount { get { return Engine.frameCount; } }
		public static float timeScale { get { return Engine.timeScale; } set { Engine.timeScale = value; } }
		public static float fixedDeltaTime { get { return Engine.fixedDeltaTime; } set { Engine.fixedDeltaTime = value; } }
	}

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		public static void Log(object message) { Write(LogType.Log, message, ""); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, ""); }
		public static void LogError(object message) { Write(LogType.Error, message, Environment.StackTrace); }
		public static void LogException(Exception exception)
		{
			Console.WriteLine("[Exception] " + exception);
			Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
		}

		static void Write(LogType type, object message, string stackTrace)
		{
			string text = message is null ? "Null" : message.ToString();
			Console.WriteLine("[" + type + "] " + text);
			Application.Log(text, stackTrace, type);
		}
	}
}
