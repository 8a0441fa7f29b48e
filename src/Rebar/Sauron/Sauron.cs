/*
 * Owns the app's remote configuration. Each config arrives as encrypted bytes, is parsed into a
 * dictionary and swapped in under a lock. The raw bytes are cached to disk and tied to the build
 * number, and when no live config exists, GetConfig falls back to that cache, which a bundled
 * default file can seed. Instance is set before the other managers start, so they can reach it
 * while starting. It also filters log output by level, chooses the server host and writes the
 * version header that request bodies begin with.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

using Rebar;
using Rebar.Util;
using Rebar.Analytics;

using UnityEngine;

namespace Rebar.Sauron{
public class Sauron
{
    private const string CachedConfigVersionKey = "CachedConfigVersion";
    public const string ConfigurationLoadedNotification = "ConfigurationLoadedNotification";

    private const int DataVersion = 4;
    private const int MinorVersion = 3;

    public const string TestHostKey = "UseSauronTestHost";

    private const string hostName = "configservice.example";
    private const string testHostName = "test.configservice.example";

    /// <summary>
    /// Guards only sauronConfig; cachedConfig is read and written without it.
    /// </summary>
    private readonly object configLock = new object();

    public static Sauron Instance { get; private set; }
    
    private string encryptionKey;
    private System.Collections.Generic.Dictionary<string, object> sauronConfig;
    private System.Collections.Generic.Dictionary<string, object> cachedConfig;

    public string AppleID { get; private set; }
    
    private Sauron( string encryptionKey, TextAsset defaultAppConfigFile, string appleID, string googlePushRegistrationID )
    {
        Instance = this;

        VersionManager.Initialize();

        InitializeSauron( encryptionKey, defaultAppConfigFile, appleID );
        AdManager.Initialize();
        PushManager.Initialize( googlePushRegistrationID );
        SocialManager.Initialize();
        RatingsPromptManager.Initialize();
        InboxManager.Instance.CheckForMailNow();
    }
    
    public static void Initialize( string encryptionKey, TextAsset defaultAppConfigFile, string appleID, string googlePushRegistrationID )
    {
        // Repeat calls are ignored, so the keys and IDs given first stay in effect.
        if( Instance != null )
            return;
        
        new Sauron( encryptionKey, defaultAppConfigFile, appleID, googlePushRegistrationID );
    }

    private void InitializeSauron( string encryptionKey, TextAsset defaultAppConfigFile, string appleID )
    {
        // The key is stored before the default file and the last config are handled, because
        // parsing a config or cache needs it.
        this.encryptionKey = encryptionKey;
        AppleID = appleID;

        // The default file is used only when GetConfig finds neither a live config nor a cache
        // valid for this build.
        if( defaultAppConfigFile != null )
        {
            SetDefaultFile( defaultAppConfigFile );
        }

        NotificationCenter.DefaultCenter.AddObserver( AppConfigRefreshed, "SessionControlResponseNotification" );

        if( ConcreteAnalytics.GetLastAppConfig() != null )
        {
            NewAppConfig( ConcreteAnalytics.GetLastAppConfig() );
        }
    }

    private void SetDefaultFile( TextAsset defaultAppConfigFile )
    {
        // The file holds one skipped version byte, then a four-byte length whose byte order is
        // reversed before conversion, then that many bytes of config data. Only the data is
        // cached, and GetConfig parses it later. Any failure is logged and the app runs without a
        // default.
        if(GetConfig(false) == null)
        {
            try
            {
                using( MemoryStream stream = new MemoryStream( defaultAppConfigFile.bytes ) )
                using( BinaryReader reader = new BinaryReader( stream ) )
                {
                    reader.ReadByte();	// version number
                    int length = BitConverter.ToInt32( EndianUtil.Reverse( reader.ReadBytes(4) ), 0 );
                    byte[] data = reader.ReadBytes( length );

                    CacheConfigData( data );
                }
            }
            catch( Exception ex )
            {
                LogError( "Unable to copy default files: " + ex );
            }
        }
    }
    
    private void AppConfigRefreshed( Notification note )
    {
        object o;
        if( note.UserInfo.TryGetValue( "AppConfigKey", out o ) ) {
            NewAppConfig( (AppConfig)o );
        }
    }
    
    private void NewAppConfig( AppConfig newConfig )
    {
        // A config without data, or with ID -1, is rejected and the current config is kept.
        if( newConfig.appConfigData == null )
        {
            Sauron.Instance.LogWarning( "No config data supplied for app config " + newConfig.appConfigID );
            return;
        }
        if( newConfig.appConfigID == -1L )
        {
            LogWarning( "No app config ID supplied for app config" );
            return;
        }
        
        Dictionary<string, object> newSauronConfig = null;
        try
        {
            newSauronConfig = new PropertyList( newConfig.appConfigData, encryptionKey ).RootObject as Dictionary<string, object>;
        }
        catch( Exception ex )
        {
            // A parse failure leaves newSauronConfig null, so the current config stays and nothing
            // is cached or posted.
            LogError( "Error loading new config: " + ex );
        }

        if( newSauronConfig == null ) {
            return;
        }

        lock( configLock )
        {
            sauronConfig = newSauronConfig;
        }
        
        // Observers are notified after the swap, so GetConfig already returns the new dictionary
        // when they run.
        NotificationCenter.DefaultCenter.PostNotification( ConfigurationLoadedNotification, null );

        CacheConfigData( newConfig.appConfigData );

        // Set sauronConfig version in Analytics
        if( Rebar.Analytics.Analytics.GetState() != Rebar.Analytics.Analytics.State.Stopped ) {
            Rebar.Analytics.Analytics.SetAppConfig( newConfig.appConfigID );
        }
    }

    private void CacheConfigData( byte[] data )
    {
        ThreadingUtil.Instance.RunOnUnityMainThread( ()=>{
            // The build number marks the cache file. GetConfig ignores the file when it was
            // written by a different build, for example when 57 is stored and the running build is
            // 58.
            PlayerPrefs.SetInt( CachedConfigVersionKey, BuildInfo.BuildNumber );
        });
        SaveUtil.WriteAllBytes( GetCacheConfigFilePath(), data );
    }

    public Dictionary<string, object> GetConfig( bool mustUseNonCached = false )
    {
        lock( configLock )
        {
            // With mustUseNonCached set, the live config is returned even when it is null, so the
            // cache is never used.
            if( mustUseNonCached || sauronConfig != null )
            {
                return sauronConfig;
            }
        }

        // The cache is parsed at most once. After a successful load it is reused. After a failure
        // cachedConfig stays null and the next call tries again.
        if( cachedConfig == null && PlayerPrefs.GetInt( CachedConfigVersionKey ) == BuildInfo.BuildNumber )
        {
            try
            {
                cachedConfig = new PropertyList( GetCacheConfigFilePath(), encryptionKey ).RootObject as Dictionary<string, object>;
            }
            catch( Exception ex )
            {
                LogVerbose( "File: " + GetCacheConfigFilePath() + " Exception while trying to load cached config: " + ex );
            }
        }
        return cachedConfig;
    }

    public Dictionary<string, object> GetAppDictionary()
    {
        return GetConfig( false ).Get<Dictionary<string, object>, string, object>( "app", null );
    }

    private string GetCacheConfigFilePath()
    {
        return Path.Combine( SaveUtil.PersistentDataPath(), "SauronConfig.bytes" );
    }

    /// <summary>
    /// The order matters: a message is logged when DebugMessageLevel is at or below its level.
    /// Warning shows warnings and errors, and Silent shows nothing. The field's default is Verbose.
    /// </summary>
    public enum LogLevel
    {
        Verbose,
        Warning,
        Error,
        Silent
    }
    
    public static LogLevel DebugMessageLevel;

    public void LogWarning( string message )
    {
        if( DebugMessageLevel <= LogLevel.Warning )
            Debug.LogWarning( message );
    }

    public void LogError( string message )
    {
        if( DebugMessageLevel <= LogLevel.Error )
            Debug.LogError( message );
    }

    public void LogVerbose( string message )
    {
        if( DebugMessageLevel <= LogLevel.Verbose )
            Debug.Log( message );
    }

    private static String currentHostName = hostName;

    public static String HostName
    {
        get
        {
            return currentHostName;
        }
    }

    public static void UpdateHostName()
    {
        // Any positive value stored under TestHostKey selects the test host, and anything else
        // selects production. The host stays production until this is called.
        currentHostName = PlayerPrefs.GetInt(TestHostKey, 0) > 0 ? testHostName : hostName;
    }

    /// <summary>
    /// Only versions above 3 write more than one byte. The defaults 4 and 3 give four bytes: the
    /// version byte, the minor version byte and the two-byte big-endian app variation ID.
    /// </summary>
    public static void WriteSauronHeader( Stream outputStream, int dataVersion = DataVersion, int minorVersion = MinorVersion )
    {
        outputStream.WriteByte( (byte)dataVersion );
        if( dataVersion > 3 )
        {
            outputStream.WriteByte( (byte)minorVersion );
            short appVariationID = ConcreteAnalytics.GetAppInstanceManager().AppVariation.AppVariationID;
            MiscUtil.Conversion.BigEndianBitConverter bitConverter = new MiscUtil.Conversion.BigEndianBitConverter();
            outputStream.Write( bitConverter.GetBytes( appVariationID ), 0, 2 );
        }
    }
}
}
