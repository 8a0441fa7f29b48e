using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using Rebar;
using Rebar.Util;
using Rebar.Analytics;
using Rebar.Sauron;
using Rebar.Saving;

/// <summary>
/// We often have users who do a "clean install" of our game which effectively wipes 
/// the device. Since we don't support NSUserDefaults on iOS, this also means the 
/// user is wiping data associated with their local identity. This MonoBehaviour is
/// responsible for listening for URL launch notifications from Aragog and, where we
/// can tell that a recovery link has been used, initiate the attempt to download and
/// restore users data.
/// </summary>
public class RecoveryManager : MonoBehaviour
{
    private const string RecoveryURLFormat = "nhlsmash://recovery?";

    // append the uid string to this URL for transfer recovery
    private void DoInitialization()
    {
        Aragog.Instance.OnHandleURL += HandleURL;

        // if we have a URL stored, handle it
        if(Aragog.Instance.LastHandledURL != null)
        {
            HandleURL(Aragog.Instance.LastHandledURL);
        }
    }

    private static void RetryHandlingURL(Notification note)
    {
        // Each retry unsubscribes first so the handler runs once per state change rather than
        // piling up.
        NotificationCenter.DefaultCenter.RemoveObserver(typeof(RecoveryManager), "IdentityProviderLoginStateChangedNotification", IdentityProviderFacebook.Instance);

        HandleURL(Aragog.Instance.LastHandledURL);
    }

    /// <summary>
    /// Only URLs with the recovery prefix and a non-empty remainder are acted on; the remainder is
    /// sent as-is as the transfer key.
    /// </summary>
    private static void HandleURL(string url)
    {
        if(url.StartsWith(RecoveryURLFormat))
        {
            string uidKey = url.Substring(RecoveryURLFormat.Length);
            if(uidKey.Length > 0)
            {
                IdentityProvider.State state = IdentityProviderFacebook.Instance.AuthenticationState;
                // Loading while a sign-in is in progress could check the data against the wrong
                // account, so handling waits for the login state to change.
                if(state == IdentityProvider.State.RestoringSession ||
                   state == IdentityProvider.State.SigningIn)
                {
                    // Retrying rechecks the state, so it may wait again if sign-in is still under
                    // way.
                    NotificationCenter.DefaultCenter.AddObserver(RecoveryManager.RetryHandlingURL, "IdentityProviderLoginStateChangedNotification", IdentityProviderFacebook.Instance, false);
                    
                }
                else
                {
	                // Cleared here as well in case an earlier wait is still registered.
	                NotificationCenter.DefaultCenter.RemoveObserver(typeof(RecoveryManager), "IdentityProviderLoginStateChangedNotification", IdentityProviderFacebook.Instance);

                    DialogMessage blockingMessage = new DialogMessage("Loading...", "Data Recovery");
                    MessageQueue.SystemMessages.QueueMessage(blockingMessage);

                    // donwload and put aside the recovery data
                    GameDataTransfer.Instance.TransferFromServer(uidKey, (byte[] data, GameDataTransfer.Error error) => 
                    { 
                        // The loading dialog is removed first on every path, success or failure.
                        MessageQueue.SystemMessages.Remove(blockingMessage, Dialog.Result.Dismissed);

                        if(data == null)
                        {
                            switch(error.ErrorType)
                            {
                                case GameDataTransfer.Error.Type.NetworkError:
                                    MessageQueue.SystemMessages.QueueMessage(new DialogMessage(
                                                 "A network error has occurred. Please make sure you are connected to the internet and try opening the recovery link again.",
                                                 "Network Error",
                                                 "OK"
                                                 ));
	                                break;
                                case GameDataTransfer.Error.Type.ServerError:
                                    MessageQueue.SystemMessages.QueueMessage(new DialogMessage(
                                                 "The game data you are trying to load does not exist or is expired.",
                                                 "No Data",
                                                 "OK"
                                                 ));
	                                break;

                                default:
                                    MessageQueue.SystemMessages.QueueMessage(new DialogMessage(
                                                 "An unknown error has occurred. Please try again later or contact support for more assistance.",
                                                 "Unknown Error",
                                                 "OK"
                                                 ));
	                                break;

                            }
                        }
                        else
                        {
                            string base64JSONString = null;
                            try
                            { 
                                // The payload is treated as UTF-8 text holding base64 JSON and
                                // passed on still encoded.
                                base64JSONString = Encoding.UTF8.GetString(data); 
                            }
                            catch(Exception)
                            { // best to presume that an exception may leak
                                MessageQueue.SystemMessages.QueueMessage(new DialogMessage(
                                    "The data returned by the server could not be decoded. Please try again or contact support for more assistance.",
                                    "Decoding Error",
                                    "OK"
                                ));
                                return;
                            }

                            // there's a possiblity that retrieval is going to fail, and in that case
                            // we want to pull users out of the data flow and put them back into a 
                            // "do something else flow" be that an upgrade to latest version or a
                            // sign in to the appropriate account via the identity system.
                            Error retrievalError = TelratraSaveManager.Instance.LoadRecoveryData(base64JSONString, false);
                            if(retrievalError.Code == ErrorCode.IncompatibleData)
                            {
                                MessageQueue.SystemMessages.QueueMessage(new DialogMessage(
                                             "You must upgrade to the latest version of the application before you can load this data",
                                             "Upgrade Required.",
                                             "OK"
                                             ), 
                                    (result) => 
                                    { 
                                        AppStoreExtensions.OpenStore(ConcreteAnalytics.GetAppInstanceManager().AppVariation.Store);
                                    });
                            }
                            else if(retrievalError.Code == ErrorCode.InvalidUser)
                            {
                               MessageQueue.SystemMessages.QueueMessage(new DialogMessage(
                                           "This data is associated with the account for " + retrievalError.UserInfo.Get("requiredUser", "<invalid account>") + ". You " +
                                           "must sign into this account before you can load this recovery data. To sign into this account, go to the main " +
                                           "menu and press the \"Login\" or \"Switch Account\" button.",
                                             "Sign in to restore",
                                             "OK"
                                             ));
                            }
                            else if(retrievalError.Code != ErrorCode.Success) 
                            {
                                MessageQueue.SystemMessages.QueueMessage(new DialogMessage(
                                             "The data returned by the server is corrupt. (" + (int)retrievalError.Code + ") Please try again or contact support for more assistance.",
                                             "Decoding Error",
                                             "OK"
                                             ));
                            }
                        }
                    });
                }
            }
        }
    }
}
