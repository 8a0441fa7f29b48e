// Stand-in for the Unity engine: Screen (a fixed 1920x1080 phone screen) and SystemInfo (this machine's real values; no graphics device; a phone's vibrator).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public sealed class Screen
	{
		/// <summary>
		/// Fixed here, whereas Unity reports the current width of the screen or window in pixels,
		/// which changes with orientation and resolution.
		/// </summary>
		public static int width { get { return 1920; } }
		public static int height { get { return 1080; } }
		public static float dpi { get { return 420f; } }
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
	}

	public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

	public enum NPOTSupport { None = 0, Restricted = 1, Full = 2 }

	public sealed class SystemInfo
	{
		static string FirstLine(string file, string prefix)
		{
			try
			{
				foreach (var line in File.ReadLines(file))
					if (line.StartsWith(prefix)) return (prefix.Length == 0 ? line : line.Substring(line.IndexOf(':') + 1)).Trim();
			}
			catch (IOException) { }
			catch (UnauthorizedAccessException) { }
			return null;
		}

		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
		public static string deviceModel { get { return FirstLine("/sys/devices/virtual/dmi/id/product_name", "") ?? RuntimeInformation.OSArchitecture.ToString(); } }
		public static string deviceName { get { return Environment.MachineName; } }
		/// <summary>
		/// Always Desktop in this stub; Unity reports the kind of device it runs on, which is
		/// Handheld on a phone.
		/// </summary>
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static string processorType { get { return FirstLine("/proc/cpuinfo", "model name") ?? RuntimeInformation.ProcessArchitecture.ToString(); } }

		// Headless: no graphics device, as Unity's null device reports.
		public static string graphicsDeviceName { get { return "Null Device"; } }
		public static string graphicsDeviceVendor { get { return "None"; } }
		public static string graphicsDeviceVersion { get { return "NULL 1.0"; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static int graphicsDeviceVendorID { get { return 0; } }
		public static int graphicsMemorySize { get { return 0; } }
		public static int graphicsShaderLevel { get { return 0; } }
		public static int maxTextureSize { get { return 0; } }
		public static int supportedRenderTargetCount { get { return 0; } }
		public static NPOTSupport npotSupport { get { return NPOTSupport.None; } }
		public static bool supportsShadows { get { return false; } }
		public static bool supportsRenderTextures { get { return false; } }
		public static bool supportsRenderToCubemap { get { return false; } }
		public static bool supportsImageEffects { get { return false; } }
		public static bool supports3DTextures { get { return false; } }
		public static bool supportsComputeShaders { get { return false; } }
		public static bool supportsInstancing { get { return false; } }
		public static bool supportsSparseTextures { get { return false; } }
		public static bool supportsStencil { get { return false; } }

		// No sensors on this machine; a vibrator, as the Android phones the game is built for have.
		public static bool supportsAccelerometer { get { return false; } }
		public static bool supportsGyroscope { get { return false; } }
		public static bool supportsLocationService { get { return false; } }
		public static bool supportsVibration { get { return true; } }
	}
}
