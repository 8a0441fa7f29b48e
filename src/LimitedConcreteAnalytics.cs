/*
 * Sends one session-control request to the server and turns its binary reply into a dictionary for
 * other listeners, while recording no events itself. The constructor hooks pause, resume and
 * shutdown, then schedules DownloadAppConfig, and Resume schedules it again. DownloadAppConfig
 * writes a header and a gzip body of client time and RequestParameters data, then waits for the
 * reply. It hands the reply to ParseResponse, whose filled dictionary is posted as
 * SessionControlResponseNotification. AddError merges every error message into one entry.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using Rebar.Analytics;
using Rebar.Sauron;
using Rebar.Util;
using UnityEngine;

public class LimitedConcreteAnalytics : Analytics {

	private const int responseCodeEnd = 0;
	private const int responseCodeError = 1;
	private const int responseCodeUserID = 2;
	private const int responseCodeAppInstanceID = 3;
	private const int responseCodeAppConfig = 4;
	private const int responseCodeCurrentTime = 5;
	private const int responseCodeAnalyticsUnavailable = 6;
	private const int responseCodeSNSResult = 7;

	private State state;

	private AppInstanceManager appInstanceManager;

	/// <summary>
	/// Set by each constructor, so GetAppInstanceManager returns null until one has run and the
	/// latest object afterwards.
	/// </summary>
	private static LimitedConcreteAnalytics instance;

	/// <summary>
	/// Stores itself as the static instance first, so GetAppInstanceManager works from here on;
	/// touching RequestParameters.Instance runs its static constructor, which loads saved state
	/// before SetParameters applies the custom values.
	/// </summary>
	public LimitedConcreteAnalytics(string appID, string buildType, AppStore store, short appVariationID, Dictionary<string, string> customParameters, LifecycleHandler lifecycleHandler, bool editorLogsAnalyticsActions) {
		instance = this;
		Aragog.Instance.OnPause += Pause;
		Aragog.Instance.OnResume += Resume;
		Aragog.Instance.OnShutdown += Shutdown;

		this.state = State.Running;
		this.appInstanceManager = new AppInstanceManager(appID, buildType, store, appVariationID, lifecycleHandler);

		RequestParameters.Instance.SetParameters(customParameters);

		// Calling DownloadAppConfig only creates the iterator; nothing is built or sent until the
		// scheduler first advances it.
		ThreadingUtil.Instance.RunLater(DownloadAppConfig(), 0f);
	}
	
	public LimitedConcreteAnalytics(string appID, string buildType, AppStore store, short appVariationID, bool editorLogsAnalyticsActions) :
		this(appID, buildType, store, appVariationID, null, new LimitedLifecycleHandler(), editorLogsAnalyticsActions) { }

	public void Pause() {
		this.state = State.Paused;
	}

	public void Resume() {
		// Each resume starts a fresh request, so every pause and resume cycle yields one more
		// notification if the reply arrives.
		ThreadingUtil.Instance.RunLater(DownloadAppConfig(), 0f);
		this.state = State.Running;
	}

	public void Shutdown() {
		this.state = State.Stopped;
	}

	/// <summary>
	/// These overrides accept and discard the call, so events, variables and config selections are
	/// not recorded by this class.
	/// </summary>
	public override void LogEventI(EventMetadata eventMetadata, object[] parameters) { }
	public override void SetVariableI(long variableID, string variableName, int value, int reasonCode = 0) { }
	public override void ChangeVariableI(long variableID, string variableName, int changeAmount, int reasonCode = 0) { }
	public override void SetUserAppInstanceValueI(string name, string value) { }
	public override void SetAppConfigI(long appConfigID) { }
	
	public override State GetStateI() {
		return state;
	}

	public static AppInstanceManager GetAppInstanceManager() {
		if (instance != null) {
			return instance.appInstanceManager;
		}
		return null;
	}

	private string GetContentRequestURL() {
		return "https://" + Rebar.Sauron.Sauron.HostName + "/sessionControl";
	}

	private IEnumerator DownloadAppConfig(float timeout = 15) {
		Dictionary<string, object> result = new Dictionary<string, object>();

		MemoryStream baseOutput = new MemoryStream();
		// The header goes into baseOutput before the gzip stream wraps it, so it stays
		// uncompressed ahead of the compressed body.
		Rebar.Sauron.Sauron.WriteSauronHeader(baseOutput, 4, 3);
		GZipOutputStream zipStream = new GZipOutputStream(baseOutput);
		ExtendedDataOutputStream output = new ExtendedDataOutputStream(zipStream);
		
		output.WriteLong(TimeManager.CurrentTimeMillis()); // the client's clock time
		bool canSendAnalyticsParameters;
		// Writes the parameters as key/value UTF pairs, ending with an empty string.
		RequestParameters.Instance.WriteParametersToStream(output, false, true, out canSendAnalyticsParameters, true);
		output.WriteByte(0);
		// Closing finishes the gzip data; MemoryStream.ToArray still works after its stream is
		// closed.
		output.Close();
		
		WWW request = new WWW(GetContentRequestURL(), baseOutput.ToArray());
		// The timeout shrinks by each frame's deltaTime only while the request is pending; e.g. at
		// 60 frames per second the default 15 seconds allows about 900 frames.
		while (!request.isDone && ((timeout = timeout - Time.deltaTime) >= 0)) {
			yield return null;
		}

		// Both failure paths end before the notification is posted, so listeners only hear about
		// replies that arrived.
		if (!request.isDone) {
			AddError(result, "No Connection");
			yield break;
		}

		if (!string.IsNullOrEmpty(request.error)) {
			string error = "Request Error downloading App Config: " + request.error;
			AddError(result, error);
			yield break;
		}

		// Elapsed realtime is taken after the download ends and is paired with any server time
		// record.
		ParseResponse(new ExtendedDataInputStream(new MemoryStream(request.bytes)), result, TimeManager.GetElapsedRealtime());

		// RequestParameters.ServerResponse observes this name and saves the user and app config
		// IDs from the dictionary.
		NotificationCenter.DefaultCenter.PostNotification(new Notification("SessionControlResponseNotification", null, result));

		UnityEngine.Debug.Log(string.Format("Client disconnected, appConfigID = {0} error = {1}",
		                              result.Get<AppConfig, string, object>("AppConfigKey", null) != null ? result.Get<AppConfig, string, object>("AppConfigKey", null).appConfigID.ToString() : "none",
		                              result.Get<string, string, object>("ErrorKey", string.Empty)));

	}

	/// <summary>
	/// Reads at most 100 records, each a code byte, an int length and a segment of that many bytes;
	/// unknown codes are skipped by length so that later records stay aligned.
	/// </summary>
	private void ParseResponse(ExtendedDataInputStream input, Dictionary<string, object> result, long responseTime) {
		for (int i = 0; i < 100; ++i) {
			byte responseCode = input.ReadByte();
			if (responseCode == responseCodeEnd) {
				break;
			}

			int length = input.ReadInt();
			input.BeginSegment(length);
			try {
				switch (responseCode) {
					case responseCodeError:
						string error = input.ReadUTF();
						AddError(result, error);
						input.EndSegment();
						break;
					case responseCodeUserID:
						ulong userID = input.ReadUnsignedLong();
						input.EndSegment();
						// Dictionary.Add throws ArgumentException if a reply repeats this code,
						// and only SegmentException is caught below.
						result.Add("UserIDKey", userID);
						break;
					case responseCodeAppInstanceID:
						ulong appInstanceID = input.ReadUnsignedLong();
						input.EndSegment();
						result.Add("AppInstanceIDKey", appInstanceID);
						break;
					case responseCodeAppConfig:
						// The ID is followed by raw config bytes that fill the rest of the
						// segment.
						long appConfigID = input.ReadUnsignedInt();
						byte[] configData = new byte[input.GetSegmentLengthRemaining()];
						input.ReadFully(configData);
						input.EndSegment();
						AppConfig appConfig = new AppConfig(appConfigID, configData);
						result.Add("AppConfigKey", appConfig);
						break;
					case responseCodeCurrentTime:
						long serverTimeMillis = input.ReadLong();
						input.EndSegment();
						TimeManager.Instance.SetReceivedTimestampFromServer(serverTimeMillis, responseTime, "analytics");
						break;
					case responseCodeAnalyticsUnavailable:
						int statusCode = input.ReadInt();
						input.EndSegment();
						result.Add("AnalyticsUnavailableKey", statusCode);
						break;
					case responseCodeSNSResult:
						string snsError = input.ReadUTF();
						input.EndSegment();
						result.Add("SNSResultKey", snsError);
						break;
					default:
						input.SkipToEndOfSegment();
						input.EndSegment();
						break;
				}
			} catch (SegmentException e) {
				AddError(result, "Error reading response: " + responseCode + "\n With Error: " + e);
			}
		}
	}

	/// <summary>
	/// Joins messages with CRLF; e.g. an error record "A" followed by a failed read gives "A", a
	/// line break, then "Error reading response: ...".
	/// </summary>
	private static void AddError(Dictionary<string, object> result, string error) {
		string existingError = result.Get<string, string, object>("ErrorKey", null);
		if (existingError != null) {
			result.Put("ErrorKey", (object)(existingError + "\r\n" + error));
		} else {
			result.Put("ErrorKey", (object)error);
		}
	}

	/// <summary>
	/// Lifecycle handler with no hooks: InitInternal registers nothing, and the app instance is
	/// built from Unity's SystemInfo and Screen values.
	/// </summary>
	public class LimitedLifecycleHandler : LifecycleHandler {

		public LimitedLifecycleHandler() { }

		protected override void InitInternal() { }

		/// <summary>
		/// The app version is a fixed string here, and the screen and device sizes both come from
		/// the current resolution.
		/// </summary>
		public override AppInstance GetCurrentAppInstance() {
			string version = "1.6.3";
			long versionID = AppInstance.EncodeVersion(version);
			string deviceType = SystemInfo.deviceModel;

			string osVersionName = GetOSVersionName();
			long osVersion = AppInstance.EncodeVersion(osVersionName);

			int screenWidth = Screen.currentResolution.width;
			int screenHeight = Screen.currentResolution.height;
			int deviceWidth = Screen.currentResolution.width;
			int deviceHeight = Screen.currentResolution.height;

			return new AppInstance(versionID, version, deviceType, osVersion, osVersionName, screenWidth, screenHeight, deviceWidth, deviceHeight);
		}

		/// <summary>
		/// Returns the trailing run of digits and dots from SystemInfo.operatingSystem: for "Foo
		/// 10.3" the backward scan stops at the space and returns "10.3". It returns "0" when the
		/// string ends in another character, is empty, or holds only digits and dots.
		/// </summary>
		private string GetOSVersionName() {
			string opSystemVersionName = SystemInfo.operatingSystem;
			char[] opSystemInfoArray = opSystemVersionName.ToCharArray();
			for (int i = (opSystemVersionName.Length - 1); i >= 0; i--) {
				if ((!char.IsDigit(opSystemInfoArray[i])) && (!opSystemInfoArray[i].Equals('.'))) {
					if (i == (opSystemVersionName.Length - 1)) {
						return "0";
					}
					return opSystemVersionName.Substring(i + 1);
				}
			}
			return "0";
		}
	}
}
