/*
 * Requests an incentivized video ad for one ad point and reports its outcome once, to a caller's
 * callback or to a default handler. Loading starts in the constructor, on the supplied message
 * queue or the system queue. While the ad is pending, a cancellable wait dialog is queued and a
 * completion notification from networks outside the ad manager is observed. The first result that
 * arrives is stored, passed on, and the wait dialog is closed; any later result is ignored.
 */
using Rebar;
using System;
using Rebar.Sauron;
using Rebar.Util;
using UnityEngine;

public class IncentivizedVideoLoader
{
    /// <summary>
    /// Premium currency granted when the outside-network completion notification arrives.
    /// </summary>
    public const int PremiumRewardAmount = 5;
    
    string adPointName;

    public IncentivizedVideoLoader(SaveGame saveGame, string adPointName, Action<IncentivizedAdResult> callback = null, MessageQueue queue = null)
    {
        this.adPointName = adPointName;
        if (callback == null)
        {
            callback = DefaultCallbackHandler;
        }
        
        this.callback = callback;
        Debug.Log("Creating IncentivizedVideoLoader");
        if (queue == null)
        {
            LoadVideo();
        }
        else
        {
            LoadVideo(queue);
        }
    }
    
    /// <summary>
    /// True for Completed or NotCompleted, the two results where an ad was shown.
    /// </summary>
    public bool ShowedVideo { get { return result == IncentivizedAdResult.Completed || result == IncentivizedAdResult.NotCompleted; } }

    public IncentivizedAdResult Result { get { return result; } }

    public void LoadVideo(MessageQueue queue)
    {
        ActuallyLoadVideo(queue);
    }

    public void LoadVideo()
    {
        ActuallyLoadVideo(MessageQueue.SystemMessages);
    }

    /// <summary>
    /// The queue is stored before the ad request because the result handler and the default handler
    /// both use it.
    /// </summary>
    void ActuallyLoadVideo(MessageQueue queue)
    {
        currentQueue = queue;
        
        AdManager.Instance.LoadAndShowIncentivizedInterstitial(
        adPointName,
        HandleIncentivizedInterstitialResult);

        // If the ad manager reported a result during the call above, the flag is already set, so
        // no dialog or observer is added.
        if (!callbackDelivered)
        {
            NotificationCenter.DefaultCenter.AddObserver(AwardCurrencyFromNonManagedNetwork, "NonManagedIncentivisedActionComplete");

            waitMessage = new ScenePrefabDialogMessage("WaitDialog",
                (loadedObject) =>
                {
                    var waitDialog = loadedObject.GetComponent<WaitDialog>();
                    waitDialog.CancelButtonVisible = true;
                    waitDialog.TitleText = "Loading Video";
                    waitDialog.Message = "Please wait...";
                });

            // Closing the dialog, through Cancel or otherwise, cancels the pending ad request for
            // this ad point.
            currentQueue.QueueMessage(waitMessage, result =>
                {
                    Rebar.Sauron.AdManager.Instance.CancelLoadAndShowIncentivizedInterstitial(adPointName);
                });
        }
    }

    void HandleIncentivizedInterstitialResult(IncentivizedAdResult result)
    {
        // The observer is removed first so a late outside-network notification cannot award
        // currency after a result.
        NotificationCenter.DefaultCenter.RemoveObserver(this);
        DeliverCallback(result);
    }

    void DebugLog(string message)
    {
        Debug.Log(DateTime.Now.ToLongTimeString() + ": " + message);
    }

    void DeliverCallback(IncentivizedAdResult typeOfResult)
    {
        // Guards against duplicate results: only the first one sets Result, reaches the callback
        // and removes the wait dialog.
        if (!callbackDelivered)
        {
            result = typeOfResult;
            DebugLog("Delivering callback");
            callbackDelivered = true;
            if (callback != null)
                callback(typeOfResult);
            if (waitMessage != null)
            {
                currentQueue.Remove(waitMessage, Dialog.Result.Dismissed);
            }
        }
        else
        {
            DebugLog("Skipping callback delivery (callback already delivered.)");
        }
    }

    public void DefaultCallbackHandler(IncentivizedAdResult result)
    {
        switch (result)
        {
            case IncentivizedAdResult.Completed:
            // Intentionally not handled
            break;

            // UnknownError falls through with an empty prefix, so its alert asks only about other
            // offers; ContentUnavailable prefixes the load failure.
            case IncentivizedAdResult.ContentUnavailable:
            case IncentivizedAdResult.UnknownError:
            string message = string.Empty;
            if (result == IncentivizedAdResult.ContentUnavailable)
            {
                message = "A video couldn't be loaded at this time. ";
            }
            // Preloads the offerwall so it can be shown if the player answers Yes.
            CSTapjoyOfferwallDisplayer.Load();
            currentQueue.QueueMessage(new DialogMessage(message + "Would you like to see other offers for gold shields?", "Alert", "Yes", "No"), callback =>
            {
                if (callback.Result == Dialog.Result.Yes)
                {
                    CSTapjoyOfferwallDisplayer.Show();
                }
            });
            break;
        }
    }
    
    void AwardCurrencyFromNonManagedNetwork(Notification note)
    {
        // Credits the current save manager's game and removes the observer, without delivering a
        // result.
        TelratraSaveManager.Instance.CurrentSaveGame.Currency.Premium.AwardInGame(PremiumRewardAmount);
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    IncentivizedAdResult result;
    Action<IncentivizedAdResult> callback;
    bool callbackDelivered;
    ScenePrefabDialogMessage waitMessage;
    MessageQueue currentQueue;
}
