using System;
using System.IO;
using UnityEngine;

namespace Rebar.Util
{
	/// <summary>
	/// Crash reporting. An unhandled exception leaves a report file in the data folder; at the
	/// next start AppCrashed tells whether the previous run ended that way, and the file is
	/// removed. Feedback is collected by the Java bridge's feedback form.
	/// </summary>
	public class CrashHandler
	{
		private const string BridgeClass = "com.valdarel.unityjavabridge.CrashHandler";
		private const string ReportFileName = "crash_report.txt";

		private static readonly object lockObject = new object();
		private static CrashHandler instance;

		private readonly string reportPath;
		private string userName;
		private string userID;

		public static CrashHandler Instance
		{
			get
			{
				lock (lockObject)
				{
					if (instance == null)
						instance = new CrashHandler();
					return instance;
				}
			}
		}

		/// <summary>Starts crash reporting for the app's id with the reporting service.</summary>
		public static void Init(string appID)
		{
			Instance.AppID = appID;
			using (var bridge = new AndroidJavaClass(BridgeClass))
			{
				bridge.CallStatic("init", appID);
			}
		}

		private CrashHandler()
		{
			string folder = Application.persistentDataPath;
			if (!string.IsNullOrEmpty(folder))
			{
				reportPath = Path.Combine(folder, ReportFileName);
				if (File.Exists(reportPath))
				{
					AppCrashed = true;
					Debug.LogWarning("The previous run crashed:\n" + File.ReadAllText(reportPath));
					File.Delete(reportPath);
				}
			}
			AppDomain.CurrentDomain.UnhandledException += (sender, e) => RecordCrash(e.ExceptionObject);
		}

		public string AppID { get; private set; }

		/// <summary>Whether the previous run of the app ended in a crash.</summary>
		public bool AppCrashed { get; private set; }

		/// <summary>Who crash reports and feedback come from; either may be null.</summary>
		public void SetUserInformation(string name, string id)
		{
			userName = name;
			userID = id;
		}

		public void ShowFeedback()
		{
			using (var bridge = new AndroidJavaClass(BridgeClass))
			{
				bridge.CallStatic("showFeedback", AppID, userName, userID);
			}
		}

		private void RecordCrash(object exception)
		{
			if (reportPath == null)
				return;
			try
			{
				File.WriteAllText(reportPath, DateTime.UtcNow.ToString("o") + " app " + AppID + " user " + userName + " " + userID + "\n" + exception);
			}
			catch (Exception)
			{
				// The process is going down; nothing more can be done.
			}
		}
	}
}
