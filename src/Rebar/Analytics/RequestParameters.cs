/*
 * Keeps one shared RequestParameters object that builds the key/value parameters sent with server
 * requests and remembers the user and app config IDs between runs. The static constructor creates
 * it; creation loads saved IDs from a file and subscribes ServerResponse to
 * SessionControlResponseNotification. GetParametersForServer assembles device, app and custom
 * values, and WriteParametersToStream serializes them. ServerResponse and SaveInfoToFile persist
 * newly received IDs.
 */
using System.Collections.Generic;
using System.IO;
using Rebar.Sauron;
using Rebar.Util;
using UnityEngine;
namespace Rebar.Analytics
{
public class RequestParameters
{
private const string savedInfoFile = "RequestParameters.csd";
private const int dataVersion1 = 1;
public ulong UserID{ get; private set; }
public long AppConfigID{ get; private set; }
public static RequestParameters Instance{ get; private set;}
private string lastReportedDeviceUID;
private bool lastReportedUsingAdvertisingID;
private Dictionary<string, string> customParams;
// Static constructor to turn off the beforeFieldInit flag so that the default value is set before LimitedConcreteAnalytics tries to set custom parameters.
static RequestParameters() { new RequestParameters(); }
private RequestParameters()
{
Instance = this;
LoadInfoFromFile();
NotificationCenter.DefaultCenter.AddObserver(ServerResponse, "SessionControlResponseNotification", null, false);
}
/// <summary>
/// The first call keeps the passed dictionary itself, so later changes the caller makes to it show
/// up here; after that, entries are merged in and null is ignored.
/// </summary>
public void SetParameters(Dictionary<string, string> parameters)
{
if (customParams == null)
{
customParams = parameters;
return;
}
if (parameters == null)
{
return;
}
foreach (string key in parameters.Keys)
{
customParams.Put(key, parameters[key]);
}
}
public void SetParameter(string key, string value)
{
if (customParams == null)
{
customParams = new Dictionary<string, string>();
}
customParams.Put(key, value);
}
public void GetParametersForServer(bool requireAllParameters, bool requestAppConfig, Dictionary<string, string> parameters, AppInstanceManager manager, out bool canSendAnalyticsParameters, bool addPushParameters)
{
//The Appvariation has not been initialized yet (does not live on "Main Thread")
if (manager.AppVariation.AppName == null)
{
Log.TagW("RequestParameters", "AppVariation not initialized before trying to add parameters. Not adding any parameters for server.");
// Leaves parameters unchanged and still reports that analytics parameters may be sent.
canSendAnalyticsParameters = true;
return;
}
if (TestDevice.IsTestDevice())
{
parameters.Put("testDevice", "true");
}
DeviceUID deviceUID = DeviceUID.GetCachedDeviceUID();
if (!deviceUID.OptedOut)
{
parameters.Put("deviceUID", deviceUID.ID);
bool hasLimitAdTrackingPerm = true;
// A reset is requested only when a previously reported advertising ID has changed to another
// advertising ID; the stored UserID is then cleared and saved, and it is not sent.
if (hasLimitAdTrackingPerm && !deviceUID.ID.Equals(lastReportedDeviceUID) && lastReportedDeviceUID != null
&& lastReportedUsingAdvertisingID && deviceUID.UsingAdvertisingID)
{
parameters.Put("resetDeviceUID", "true");
if (UserID != 0)
{
UserID = 0;
SaveInfoToFile();
}
}
else if (UserID != 0)
{
parameters.Put("userID", UserID.ToString());
}
// These are kept in memory only and are written out the next time SaveInfoToFile runs.
lastReportedDeviceUID = deviceUID.ID;
lastReportedUsingAdvertisingID = deviceUID.UsingAdvertisingID;
}
else
{
parameters.Put("deviceUID", "optout");
}
if (manager.GetCurrentAppInstanceID() != 0)
{
parameters.Put("appInstanceID", manager.GetCurrentAppInstanceID().ToString());
}
parameters.Put("build", manager.AppVariation.Build);
parameters.Put("store", manager.AppVariation.Store.GetStoreName());
// Overwrites the version, device and screen keys from the current app instance.
SetParameters(parameters, manager.GetCurrentAppInstance());
if (addPushParameters)
{
PushManager.AddSNSTokenParameters(parameters);
}
parameters.Put("appID", manager.AppVariation.AppName);
if (AppConfigID != 0)
{
parameters.Put("appConfigID", AppConfigID.ToString());
}
if (requestAppConfig)
{
parameters.Put("needAppConfig", "true");
}
if(manager.TestConfigMode){
parameters.Put("test_config_mode", "true");
}
// Custom parameters are applied last, after the built-in keys.
if (customParams != null)
{
foreach (string key in customParams.Keys)
{
parameters.Put(key, customParams[key]);
}
}
// Opted-out devices still get a full parameter set, but this flag comes back false.
canSendAnalyticsParameters = !deviceUID.OptedOut;
}
public void WriteParametersToStream(ExtendedDataOutputStream output, bool requireAllParameters, bool requestAppConfig, out bool canSendAnalyticsParameters, bool addPushParameters)
{
Dictionary<string, string> requestParameters = new Dictionary<string, string>();
GetParametersForServer(requireAllParameters, requestAppConfig, requestParameters, ConcreteAnalytics.GetAppInstanceManager(), out canSendAnalyticsParameters, addPushParameters);
foreach (string key in requestParameters.Keys)
{
string value = requestParameters[key];
output.WriteUTF(key);
output.WriteUTF(value);
}
// An empty string marks the end of the pairs.
output.WriteUTF("");
}
public void ServerResponse(Rebar.Util.Notification note)
{
IDictionary<string, object> userInfo = note.UserInfo;
ulong userID = userInfo.Get("UserIDKey", 0ul);
ulong appInstanceID = userInfo.Get("AppInstanceIDKey", 0ul);
AppConfig appConfig = userInfo.Get<AppConfig, string, object>("AppConfigKey", null);
long appConfigID = appConfig == null ? 0 : appConfig.appConfigID;
// IDs are saved only when a reply carries a nonzero user ID, app instance ID and app config ID;
// the app instance ID is checked but not kept here.
if ((userID == 0) || (appInstanceID == 0) || (appConfigID == 0))
{
return;
}
UserID = userID;
AppConfigID = appConfigID;
SaveInfoToFile();
}
/// <summary>
/// Layout: version int, user ID, app config ID, last device UID, a "true" or "false" advertising
/// flag, then the Check value; LoadInfoFromFile reads them in the same order.
/// </summary>
private void SaveInfoToFile()
{
MemoryStream output = new MemoryStream(24);
ExtendedDataOutputStream stream = new ExtendedDataOutputStream(output);
stream.WriteInt(dataVersion1);
try
{
stream.WriteUnsignedLong(UserID);
stream.WriteUnsignedInt(AppConfigID);
stream.WriteUTF(lastReportedDeviceUID);
stream.WriteUTF(lastReportedUsingAdvertisingID ? "true" : "false");
stream.WriteLong(Check(UserID, AppConfigID));
stream.Flush();
SaveUtil.WriteAllBytes(Path.Combine(SaveUtil.PersistentDataPath(), savedInfoFile), output.ToArray());
}
catch (System.Exception e)
{
AnalyticsLog.E("Error while saving AppInstanceManager", false, e);
}
}
private void LoadInfoFromFile()
{
string loadFile = Path.Combine(SaveUtil.PersistentDataPath(), savedInfoFile);
if(!File.Exists(loadFile))
{ return; }
byte[] bytes = File.ReadAllBytes(loadFile);
if (bytes == null)
{
return;
}
try
{
ExtendedDataInputStream input = new ExtendedDataInputStream(new MemoryStream(bytes));
int version = input.ReadInt();
if (version == dataVersion1)
{
ulong userID = input.ReadUnsignedLong();
long appConfigID = input.ReadUnsignedInt();
string lastReportedDeviceUID = input.ReadUTF();
string lastReportedUsingAdvertisingID = input.ReadUTF();
long check = input.ReadLong();
// On a mismatch both IDs are zeroed and the saved device UID fields are not restored.
if (check != Check(userID, appConfigID))
{
UserID = 0;
AppConfigID = 0;
AnalyticsLog.E("checksum failed for RequestParameters", false, new System.Exception("checksum failed for RequestParameters"));
return;
}
UserID = userID > 0 ? userID : 0;
AppConfigID = appConfigID > 0 ? appConfigID : 0;
this.lastReportedDeviceUID = lastReportedDeviceUID;
this.lastReportedUsingAdvertisingID = lastReportedUsingAdvertisingID.Equals("true") ? true : false;
}
else
{
// Any other version leaves every field at its default.
AnalyticsLog.E("Invalid RequestParameters data version: {0}", false, new System.Exception("Invalid RequestParameters data version"), version);
}
}
catch (System.Exception e)
{
Log.TagE("RequestParameters", "Unable to read info from file", e);
UserID = 0;
AppConfigID = 0;
}
}
/// <summary>
/// Example: userID 230 and appConfigID 25 give 230/23 + 25%11 = 10 + 3 = 13; a zero ID adds 0.
/// </summary>
private long Check(ulong userID, long appConfigID)
{
return (long)(userID != 0 ? userID / 23 : 0) + (appConfigID != 0 ? appConfigID % 11 : 0);
}
/// <summary>
/// Uses the indexer, so existing values for these keys are replaced.
/// </summary>
public void SetParameters(Dictionary<string, string> parameters, AppInstance appInstance) {
parameters["version"] = appInstance.VersionName;
parameters["deviceType"] = appInstance.DeviceType;
parameters["osVersion"] = appInstance.OsVersionName;
parameters["screenWidth"] = appInstance.ScreenWidth.ToString();
parameters["screenHeight"] = appInstance.ScreenHeight.ToString();
parameters["deviceWidth"] = appInstance.DeviceWidth.ToString();
parameters["deviceHeight"] = appInstance.DeviceHeight.ToString();
}
/// <summary>
/// Deletes the saved file, detaches this object from notifications and creates a new instance; the
/// new one becomes Instance and starts with no saved IDs and no custom parameters.
/// </summary>
public void ResetData(){
string loadFile = Path.Combine(SaveUtil.PersistentDataPath(), savedInfoFile);
File.Delete(loadFile);
NotificationCenter.DefaultCenter.RemoveObserver(this);
new RequestParameters();
}
}
}
