// Stand-in for the Unity engine: the Android Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJNI,
// AndroidJNIHelper). There is no Java VM here. The bridge answers what this machine can answer for real
// (free space on the disk of persistentDataPath, no external storage, the machine id as device id, the app's
// files folder), the link the app was opened with and whether the device is a test device, as the host gives them
// (EngineHost.LaunchURL, TestDevice), and default values otherwise; the ad plugin reports "no fill" through its own callback.
// A native dialog (NativeDialog.show) is shown as on a phone: it waits, the host reading it (EngineHost.Dialog), until the
// player presses one of its buttons (EngineHost.PressDialogButton); then its index goes to the listener the call named.
using System;
using System.IO;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		// Name of the Java class, or for an object handed back by a call, "<class>.<method>".
		internal readonly string className;
		internal readonly object[] args;
		private string adUnitId;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
			this.args = args ?? new object[0];
		}

		public void Call(string methodName, params object[] args)
		{
			if (className == AdMobPlugin && methodName == "init" && args != null && args.Length > 0)
				adUnitId = args[0] as string;
			else if (className == AdMobPlugin && methodName == "loadAd")
			{
				// The plugin's failure callback, as the Java side sends it with UnitySendMessage.
				GameObject receiver = GameObject.Find("AdMobInterstitialBehaviour");
				if (receiver != null)
					receiver.SendMessage("FailedToReceiveAd", adUnitId + "?No fill");
			}
		}

		public ReturnType Call<ReturnType>(string methodName, params object[] args)
		{
			return Answer<ReturnType>(methodName, args);
		}

		public IntPtr GetRawObject() { return IntPtr.Zero; }

		public IntPtr GetRawClass() { return IntPtr.Zero; }

		public void Dispose() { }

		private const string AdMobPlugin = "com.valdarel.unityjavabridge.AdMobInterstitialAndroid";
		private const string Bridge = "com.valdarel.unityjavabridge.";

		internal T Answer<T>(string member, object[] args)
		{
			object answer = Lookup(member, args);
			if (answer is T)
				return (T)answer;
			// A helper class of the app's own Java bridge hands back an object whose own answers are defaults.
			if (typeof(T) == typeof(AndroidJavaObject) && className.StartsWith(Bridge, StringComparison.Ordinal))
				return (T)(object)new AndroidJavaObject(className + "." + member);
			return default(T);
		}

		private object Lookup(string member, object[] args)
		{
			switch (className + "." + member)
			{
				case Bridge + "CheckStorageSpace.getAvailableInternalStorageSpace":
					return FreeBytes(Application.persistentDataPath);
				case Bridge + "CheckStorageSpace.getAvailableExternalStorageSpace":
					return 0L;
				case Bridge + "CheckStorageSpace.getHasExternalStorage":
					return false;
				case Bridge + "LaunchFromURL.launchURL":
					return EngineHost.LaunchURL;
				case Bridge + "TestDeviceHelper.isTestDevice":
					return EngineHost.TestDevice;
				case Bridge + "NativeDialog.show":
					// shown until the player presses one of its buttons (EngineHost.PressDialogButton)
					var dialog = EngineHost.Dialog = new NativeDialogShown((string)args[0], (string)args[1], (string[])args[2], (string)args[3], (string)args[4]);
					Debug.Log("NativeDialog shown: " + dialog.Title + ": " + dialog.Message + " [" + string.Join(" | ", dialog.Buttons) + "]");
					return true;
				case Bridge + "DeviceUIDHelper.getPersistentID":
				case Bridge + "DeviceUIDHelper.getCacheDeviceUIDNow.getID":
					return MachineId();
				case "com.unity3d.player.UnityPlayer.currentActivity":
					return new AndroidJavaObject("android.app.Activity");
				case "android.app.Activity.getFileStreamPath":
					string files = Application.persistentDataPath;
					return string.IsNullOrEmpty(files) ? null : new AndroidJavaObject("java.io.File", Path.Combine(files, (string)args[0]));
				case "java.io.File.getAbsolutePath":
					return Path.GetFullPath((string)this.args[0]);
			}
			return null;
		}

		private static long FreeBytes(string path)
		{
			string full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path).TrimEnd('/') + "/";
			// The disk is the mount point with the longest root that holds the folder.
			DriveInfo best = null;
			string bestRoot = "";
			foreach (DriveInfo drive in DriveInfo.GetDrives())
			{
				string root = drive.RootDirectory.FullName.TrimEnd('/') + "/";
				if (full.StartsWith(root, StringComparison.Ordinal) && root.Length > bestRoot.Length && drive.IsReady)
				{
					best = drive;
					bestRoot = root;
				}
			}
			return best == null ? 0L : best.AvailableFreeSpace;
		}

		private static string MachineId()
		{
			foreach (string file in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
				if (File.Exists(file))
					return File.ReadAllText(file).Trim();
			return null;
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }

		public void CallStatic(string methodName, params object[] args) { }

		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args)
		{
			return Answer<ReturnType>(methodName, args);
		}

		public FieldType GetStatic<FieldType>(string fieldName)
		{
			return Answer<FieldType>(fieldName, null);
		}
	}

	/// <summary>A dialog the app's Java bridge shows: its title, message and buttons, and where the pressed button's index goes.</summary>
	public sealed record NativeDialogShown(string Title, string Message, string[] Buttons, string ListenerObject, string ListenerMethod);

	public struct jvalue
	{
		public IntPtr l;
	}

	public static class AndroidJNIHelper
	{
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature) { return IntPtr.Zero; }

		public static jvalue[] CreateJNIArgArray(object[] args) { return new jvalue[args.Length]; }
	}

	public static class AndroidJNI
	{
		public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { return IntPtr.Zero; }
	}
}
