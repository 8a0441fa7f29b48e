/*
 * Registers the device for push notifications through a Java bridge object and tells the server,
 * via session-control requests, whether to register or unregister the device's push token. The
 * constructor sets Instance, subscribes to session-control responses and starts registration. A
 * coroutine then polls the bridge until a token arrives. AddSNSTokenParameters reads the two
 * pending flags and the token when request parameters are built. SessionControlFinished clears
 * those flags once the server answers, and on success it stores the reported token and app version
 * in PlayerPrefs so the next launch can skip registration.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Rebar;
using Rebar.Util;
using Rebar.Analytics;

using UnityEngine;

using ICSharpCode.SharpZipLib.GZip;

namespace Rebar.Sauron{
public class PushManager
{
	private const string LastReportedTokenForAppVersion	= "LastReportedTokenForAppVersion";
	private const string LastReportedToken				= "LastReportedToken";

	private bool needsToRegisterFromSessionController;
	private bool needsToUnregisterFromSessionController;

	private string token;

	public static PushManager Instance
	{
		get;
		private set;
	}

	private PushManager( string googleRegistrationID )
	{
		Instance = this;

		// Subscribes before registering, so a server response that follows the first registration
		// request still reaches SessionControlFinished.
		NotificationCenter.DefaultCenter.AddObserver( SessionControlFinished, "SessionControlResponseNotification" );

		RegisterForPushNotifications( googleRegistrationID );
	}

	internal static void Initialize( string googleRegistrationID )
	{
		new PushManager( googleRegistrationID );
	}

	private void RegisterForPushNotifications( string googleRegistrationID )
	{
		// Registration is needed when the stored app version differs from the current one, and
		// unregistration when the user has turned pushes off.
		needsToRegisterFromSessionController = NeedsAndroidRegistration();
		needsToUnregisterFromSessionController = !ArePushesEnabled();

		using( AndroidJavaObject gcmBridge = new AndroidJavaClass( "com.valdarel.unityjavabridge.GcmBridge" ).CallStatic<AndroidJavaObject>( "getInstance" ) )
		{
			gcmBridge.Call( "register", needsToRegisterFromSessionController, googleRegistrationID );
		}

		// Polling starts after the bridge's register call, so the token read in the loop comes
		// from that registration.
		ThreadingUtil.Instance.RunOnUnityMainThread( CheckForAndroidToken() );
	}

	/// <summary>
	/// Polls once per frame until the bridge returns a non-empty ID. A token that differs from the
	/// last reported one forces registration even when the app version is unchanged.
	/// </summary>
	private IEnumerator CheckForAndroidToken()
	{
		bool receivedToken = false;
		AndroidJavaObject gcmBridge = new AndroidJavaClass( "com.valdarel.unityjavabridge.GcmBridge" ).CallStatic<AndroidJavaObject>( "getInstance" );
		while( !receivedToken )
		{
			token = gcmBridge.Call<string>( "getRegistrationID" );

			if( !string.IsNullOrEmpty( token ) )
			{
				receivedToken = true;

				if( !token.Equals( PlayerPrefs.GetString( LastReportedToken, string.Empty ) ) )
				{
					needsToRegisterFromSessionController = true;
				}
			}
			yield return null;
		}
		yield return null;
	}

	private bool NeedsAndroidRegistration()
	{
		string lastReportedTokenForAppVersion = PlayerPrefs.GetString( LastReportedTokenForAppVersion, string.Empty );
		string appVersion = BuildInfo.VersionNumber;

		if( !appVersion.Equals( lastReportedTokenForAppVersion ) )
			return true;
		return false;
	}

	private void SessionControlFinished( Rebar.Util.Notification note )
	{
		string snsResult = note.UserInfo.Get( "SNSResultKey", (string)null );
		// A missing or empty result still reaches the last line below, so only the unregister
		// request counts as done.
		if( !String.IsNullOrEmpty( snsResult ) )
		{
			if( snsResult.Equals( "success" ) )
			{
				needsToRegisterFromSessionController = false;

				// The PlayerPrefs writes are sent to the Unity main thread, because this handler
				// may run elsewhere.
				ThreadingUtil.Instance.RunOnUnityMainThread( ()=>{
					PlayerPrefs.SetString( LastReportedTokenForAppVersion, BuildInfo.VersionNumber );
					PlayerPrefs.SetString( LastReportedToken, token );
				});
			}
			else
			{
				Sauron.Instance.LogError( "Error while registering SNS Token: " + snsResult );
				// Returning here keeps both flags set, so the next request repeats the register or
				// unregister.
				return;
			}
		}
		needsToUnregisterFromSessionController = false;
	}

	public bool HasRemoteNotifications()
	{
		AndroidJavaObject gcmBridge = new AndroidJavaClass( "com.valdarel.unityjavabridge.GcmBridge" ).CallStatic<AndroidJavaObject>( "getInstance" );
		return gcmBridge.Call<bool>( "hasRemoteNotifications" );
	}

	public string ConsumeRemoteNotificationAndGetAction()
	{
		if( !HasRemoteNotifications() )
		{
			return null;
		}
		AndroidJavaObject gcmBridge = new AndroidJavaClass( "com.valdarel.unityjavabridge.GcmBridge" ).CallStatic<AndroidJavaObject>( "getInstance" );
		return gcmBridge.Call<string>( "consumeRemoteNotificationsAndGetAction" );
	}

	public void Unregister()
	{
		ThreadingUtil.Instance.RunOnUnityMainThread( ()=> {
			AndroidJavaObject gcmBridge = new AndroidJavaClass( "com.valdarel.unityjavabridge.GcmBridge" ).CallStatic<AndroidJavaObject>( "getInstance" );
			gcmBridge.Call( "unregister" );
		});
		needsToUnregisterFromSessionController = true;
	}

	/// <summary>
	/// Registering takes precedence over unregistering. Registration is sent only once a token is
	/// known, and until then a pending unregister is sent instead. Dictionary.Add throws if the key
	/// is already present, so call this once per parameter set.
	/// </summary>
	internal static void AddSNSTokenParameters( Dictionary<string, string> serverParameters )
	{
		if( Instance != null )
		{
			if( Instance.needsToRegisterFromSessionController && !string.IsNullOrEmpty( Instance.token ) )
			{
				serverParameters.Add( "registerSNSWithToken", Instance.token );
			}
			else if( Instance.needsToUnregisterFromSessionController )
			{
				serverParameters.Add( "unregisterSNS", "true" );
			}
		}
	}

	public bool ArePushesEnabled()
	{
		// An unset preference counts as enabled.
		return PlayerPrefs.GetString( "PushesEnabled", "true" ).Equals( "true" );
	}

	public void SetPushesEnabled( bool enabled )
	{
		PlayerPrefs.SetString( "PushesEnabled", enabled ? "true" : "false" );

		if( !enabled )
		{
			Unregister();
			needsToRegisterFromSessionController = false;
		}
		else
		{
			needsToRegisterFromSessionController = true;
			needsToUnregisterFromSessionController = false;
		}
	}

	/// <summary>
	/// The version header (4, 3) is written uncompressed, and the timestamp, parameters and a 0
	/// terminator follow inside the gzip stream. Closing the writer finishes the gzip trailer
	/// before ToArray copies the bytes, which are sent as a POST body.
	/// </summary>
	public void UpdateServerStatus()
	{
		bool newImpression;
		MemoryStream memoryStream = new MemoryStream();

		Sauron.WriteSauronHeader( memoryStream, 4, 3 );

		GZipOutputStream compressingStream = new GZipOutputStream( memoryStream );
		ExtendedDataOutputStream edos = new ExtendedDataOutputStream( compressingStream );

		edos.WriteLong(TimeManager.CurrentTimeMillis());
		RequestParameters.Instance.WriteParametersToStream( edos, false, true, out newImpression, true );
		edos.WriteByte( 0 ); //end of parameters
		edos.Close();

		WWW www = new WWW(GetContentRequestURL(), memoryStream.ToArray());
	}

	private string GetContentRequestURL()
	{
		// Uses the host that Sauron.UpdateHostName last selected.
		return "https://" + Sauron.HostName + "/sessionControl";
	}
}
}
