using System;
using Rebar;
using Rebar.Analytics;
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;
using System.Collections;


/// <summary>
/// Load scene, but also clears out old versions of asset bundles
/// </summary>
public class TelratraLoadMainScreen : LoadMainScreen
{
    private const long ExpectedDataUse = 5 * 1024 * 1024; // 5 MB
    private const long ExpectedCacheUse = 250 * 1024 * 1024; // 250 MB

    private bool dialogDismissed;
    private bool continueAnyway;

    protected override IEnumerator RunBeforeLoadingAssetBundles()
    {
        Debug.Log("Last uptime: " + PlayerPrefs.GetString("lastUptime"));
        // A missing key defaults to "0", so both a missing value and a stored "0" count as a first
        // launch.
        bool isFirstLaunch = PlayerPrefs.GetString("lastUptime", "0") == "0";
        if (isFirstLaunch)
            AnalyticsEvents.FirstAppLaunch();

        AnalyticsEvents.TelratraLoadingScreenShown();

        yield return new WaitForSeconds(0.4f);
        // The scale string must match the bundle names exactly, because Caching looks entries up
        // by URL and version.
        CleanUpOldAssetBundles();

        // We want to alert players if they don't have enough storage space available for data and/or asset bundle caching. We need some number representing the maximum amount of data reasonable
        // for them to have in order to shut this off and lessen interruptions to the loading process. The original plan was to determine how much storage the player had available for the 
        // default quality level and resolution scale. Unfortunately, this was proving prohibitively costly, as we need to load all the asset bundles first before determining this. Unity's 
        // documentation states that quality levels don't change file sizes, so I arrived at "the amount of disk space the player will use for their data and asset bundles before launching 
        // their first game" - 5 MB for data, and 250 MB for asset bundles. The abstraction is rather leaky here - the assumption that 5 MB is the most we will ever need before launching a
        // game is easily messed up by future local Party code changes - but it should be fine for now. Making this more rigorous would be better, but would also require work that issues
        // from the LoadMainScreen would not likely be worth.

        long bytesAlreadyUsed = Caching.spaceOccupied;

        bool hasExternalStorage = GetHasExternalStorage();
        long internalStorageSpaceAvailable = GetAvailableInternalStorageSpace();
        long externalStorageSpaceAvailable = (hasExternalStorage) ? GetAvailableExternalStorageSpace() : internalStorageSpaceAvailable;
        Debug.Log("Checked storage space: internal=" + internalStorageSpaceAvailable + " bytes;"
            + " external=" + ((hasExternalStorage) ? externalStorageSpaceAvailable.ToString() : "<unavailable>"));

        // If we don't have external space, we won't be able to use bundles, and so everything is stored in the
        // internal space. In that case, subtract off what we would need to allocate for saving and caching from the
        // internal space. We can't use the UI thing here, because it does that by decreasing the cached use value from
        // 250 to 0 MB once we get past a certain point; but we want to actually make the check for space more lenient.
        bool notEnoughSpaceToLoadAssetBundles = (externalStorageSpaceAvailable + bytesAlreadyUsed) < ExpectedCacheUse;
        if (!hasExternalStorage)
            internalStorageSpaceAvailable -= Math.Max(ExpectedCacheUse - bytesAlreadyUsed, 0);
        bool notEnoughSpaceToSaveGameData = internalStorageSpaceAvailable < ExpectedDataUse;
        // We can't do anything about low space on a phone with no external storage but plenty of internal storage - no way to send data off.
        if (hasExternalStorage)
        {
            if (notEnoughSpaceToSaveGameData)
            {
                string text = "You are critically low on internal storage space. Insufficient storage space may cause your game to not save properly, which could lead to instability and cause you to lose game progress. It is strongly recommended that you have at least " + FormatDataSize(ExpectedDataUse) + " of free space on internal storage before playing.";
                yield return StartCoroutine(DisplayNativeDialog(text));
            }
            else if (notEnoughSpaceToLoadAssetBundles)
            {
                long requiredSpace = ExpectedCacheUse - (externalStorageSpaceAvailable + bytesAlreadyUsed);
                string text = "You are very low on external storage space. For best performance and stability, it is recommended that you free up at least " + FormatDataSize(requiredSpace) + " more space on external storage.";
                yield return StartCoroutine(DisplayNativeDialog(text));
            }
        }
        else if (notEnoughSpaceToSaveGameData || notEnoughSpaceToLoadAssetBundles)
        {
            // Without external storage, externalStorageSpaceAvailable holds the raw internal
            // figure. Here it is compared with cache plus data need together.
            long requiredSpace = (Math.Max(ExpectedCacheUse - bytesAlreadyUsed, 0) + ExpectedDataUse) - externalStorageSpaceAvailable;
            string text = "You are very low on storage space. Insufficient storage space may cause your game to not save properly, which could lead to instability and cause you to lose game progress. It is strongly recommeneded that you free up at least " + FormatDataSize(requiredSpace) + " more space before playing.";
            yield return StartCoroutine(DisplayNativeDialog(text));
        }
    }

    private void CleanUpOldAssetBundles()
    {
        // compute the current asset bundle scale
        float assetBundleScale = LocalAssetBundleLoader.DefaultAssetBundleScale * 100;
        string assetBundleScaleString;
        if (Single.IsNaN(assetBundleScale))
        {
            assetBundleScaleString = String.Empty;
        }
        else if (assetBundleScale == Mathf.Floor(assetBundleScale))
        {
            assetBundleScaleString = "_" + assetBundleScale.ToString();
        }
        else
        {
            assetBundleScaleString = "_" + assetBundleScale.ToString().TrimEnd('0');
        }

        int[] allPastVersions = { 393, 397, 423, 437 };

        CleanUpAssetBundle("shared", string.Empty, allPastVersions);
        CleanUpAssetBundle("mainscenes", assetBundleScaleString, allPastVersions);
        CleanUpAssetBundle("mainassets", assetBundleScaleString, allPastVersions);
        // These two bundles always use the "_100" suffix, whatever the current scale.
        CleanUpAssetBundle("AwayUniforms", "_100", allPastVersions);
        CleanUpAssetBundle("UnresizableLocalAssets", "_100", allPastVersions);
    }

    private void CleanUpAssetBundle(string filename, string scaleStr, int[] versions)
    {
        string url = "http://localhost/" + filename + scaleStr + ".unity3d";

        // Only versions that are actually cached are touched. Other versions are skipped.
        foreach (int version in versions)
        {
            if (Caching.IsVersionCached(url, version))
            {
                Debug.Log("Deleting old asset bundle (" + filename + ", version " + version + ")");
                var www = WWW.LoadFromCacheOrDownload(url, version, 1u);
                www.Dispose();
            }
        }
    }

    private long GetAvailableInternalStorageSpace()
    {
        using (AndroidJavaClass jc = new AndroidJavaClass("com.valdarel.unityjavabridge.CheckStorageSpace"))
        {
            return jc.CallStatic<long>("getAvailableInternalStorageSpace");
        }
    }

    private long GetAvailableExternalStorageSpace()
    {
        using (AndroidJavaClass jc = new AndroidJavaClass("com.valdarel.unityjavabridge.CheckStorageSpace"))
        {
            return jc.CallStatic<long>("getAvailableExternalStorageSpace");
        }
    }

    private bool GetHasExternalStorage()
    {
        using (AndroidJavaClass jc = new AndroidJavaClass("com.valdarel.unityjavabridge.CheckStorageSpace"))
        {
            return jc.CallStatic<bool>("getHasExternalStorage");
        }
    }

    private string FormatDataSize(long bytes)
    {
        long bytesPerUnit;
        string unit = StringFormatting.GetDataUnit(bytes, out bytesPerUnit);
        // Shown to one decimal in the unit StringFormatting picks, for example "5.0 MB".
        double amount = (double)bytes / bytesPerUnit;
        return amount.ToString("F1") + " " + unit;
    }

    private IEnumerator DisplayNativeDialog(string message)
    {
        var dialog = new NativeDialog("Low Space", message, "Exit", "Continue");
        dialog.Show(delegate(NativeDialog d)
        {
            this.dialogDismissed = true;
            // Button index 1 is "Continue". Any other result quits the application.
            this.continueAnyway = d.ButtonIndex == 1;
        });
        while (!this.dialogDismissed)
        {
            yield return null;
        }
        if (!this.continueAnyway)
        {
            Application.Quit();
        }
    }
}
