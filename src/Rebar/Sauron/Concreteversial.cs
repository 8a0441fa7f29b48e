/*
 * Downloads one ad point's list of ads, picks one whose conditions pass, loads its asset bundle
 * and places an instance in the scene. It also routes taps on that instance to app-wide actions.
 * ConcreteAd drives the flow: RequestAd sets loadingAd, and a list refresh, if needed, ends in
 * ContentLoadComplete or DownloadCanceled. Both call FindAndDownloadAd, whose download delegate
 * reports back through OnAdLoadSucceeded or OnAdLoadFailed. ConcreteAdPoint creates a ConcreteAd
 * at Start and calls Show on success. AdvertisingEvents parses "type:info" action strings and lets
 * subscribers or a built-in default handle them.
 */
using System;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

using Rebar.Util;
using Rebar.Ui;
using Rebar.Analytics;

namespace Rebar.Sauron
{
    /// <summary>
    /// Holds one ad point's list and at most one loaded ad: loadingAdContent is the ad being
    /// fetched, currentAdContent the one whose bundle is loaded, and activeAdObject its instance in
    /// the scene.
    /// </summary>
    public class ConcreteAd : ContentListDownloader<ConcreteAdContent>
    {
        /// <summary>
        /// ID of the ad last shown. It is saved into the list JSON and sent with every list request
        /// as lastAdID. It is 0 until an ad is shown or a saved value is restored.
        /// </summary>
        private int lastAd;
        /// <summary>
        /// Set while a list download runs. It blocks a second download and makes RequestAd wait for
        /// that download's completion callbacks, which are the only places that clear it.
        /// </summary>
        private bool refreshingList;
        /// <summary>
        /// Set from RequestAd until a success or failure callback. List download callbacks start an
        /// ad download only while it is set.
        /// </summary>
        private bool loadingAd;
        private ConcreteAdContent loadingAdContent;
        private ConcreteAdContent currentAdContent;
        private AssetBundle loadedAdBundle;
        private GameObject activeAdObject;
        private bool shouldRefreshAutomatically;
        /// <summary>
        /// Set by RefreshContentTokens; the next FindAndDownloadAd expires every ad's bundle token
        /// once and then clears it.
        /// </summary>
        private bool refreshAllTokens;
        private ConcreteAdDownloadDelegate downloadDelegate;
        /// <summary>
        /// Built once per instance from Sauron.HostName and returned by GetContentRequestURL.
        /// </summary>
        private readonly string ConcreteAdURL = "https://" + Sauron.HostName + "/concreteAd";

        public event EventHandler<AdLoadEventArgs> AdLoadSucceeded;
        public event EventHandler<AdLoadEventArgs> AdLoadFailed;
        public event EventHandler<EventArgs> WillShow;
        public event EventHandler<EventArgs> DidShow;
        public event EventHandler<EventArgs> WillClose;
        public event EventHandler<EventArgs> DidClose;
        public event EventHandler<AdClickedEventArgs> AdClicked;
        
        public string AdPointName { get; private set; }
        
        /// <summary>
        /// Null whenever no ad bundle is loaded, for example after UnloadAd or CloseAd.
        /// </summary>
        public string CurrentAd { get { return currentAdContent != null ? currentAdContent.RCI.ContentName : null; } }

        /// <summary>
        /// Passed to both list downloads and bundle downloads; infinity means no time limit by
        /// default.
        /// </summary>
        public float RequestTimeout { get; set; }

        /// <summary>
        /// Loads the saved list first. A download starts only when nothing was saved or automatic
        /// refresh is on; otherwise the saved list is used as is.
        /// </summary>
        public ConcreteAd(string adPoint, bool refreshAutomatically)
        {
            AdPointName = adPoint;
            shouldRefreshAutomatically = refreshAutomatically;
            RequestTimeout = float.PositiveInfinity;
            LoadContentListFromDisk();
            if(ContentList == null || shouldRefreshAutomatically) RefreshContentList();
        }

        public void RefreshContentTokens()
        {
            refreshAllTokens = true;
        }

        public void RefreshContentList()
        {
            if (refreshingList) return;
            refreshingList = true;
            // Queued through ThreadingUtil.RunLater; refreshingList stays set until
            // ContentLoadComplete or DownloadCanceled clears it.
            ThreadingUtil.Instance.RunLater(DoDownload(RequestTimeout));
        }

        /// <summary>
        /// When a list download fails while a request is pending, falls back to the saved list, but
        /// only to ads whose content is already downloaded. FindAndDownloadAd(false) raises no
        /// failure of its own, so the failure is raised here with loadSuccessful false.
        /// </summary>
        protected override void DownloadCanceled(string error)
        {
            refreshingList = false;
            
            if(loadingAd)
            {
                if(ContentList == null || !FindAndDownloadAd(false))
                {
                    OnAdLoadFailed(error, false);
                }
            }
        }

        protected override void WriteCustomJSONData(JSONObject sourceObject)
        {
            sourceObject["lastAd"] = new JSONValue(lastAd);
        }

        /// <summary>
        /// With automatic refresh, a list that was not freshly downloaded has every bundle token
        /// marked for expiry on the next ad search. A pending request is resumed as an online
        /// search. lastAd is then restored from the saved JSON when the key exists.
        /// </summary>
        protected override void ContentLoadComplete(JSONObject sourceObject, bool downloaded)
        {
            refreshingList = false;
            if(shouldRefreshAutomatically && !downloaded)
            {
                RefreshContentTokens();
            }

            if(loadingAd) FindAndDownloadAd(true);

            if (sourceObject.ContainsKey("lastAd")) lastAd = (int)sourceObject.GetNumber("lastAd");
        }
        
        /// <summary>
        /// loadingAd is set before the refreshingList check, so a list download already running
        /// picks up this request when it completes; a second call while loading is ignored. With
        /// automatic refresh on, every request downloads a new list before an ad is chosen.
        /// </summary>
        public void RequestAd()
        {
            if(loadingAd) return;
            loadingAd = true;
            if(refreshingList) return;
            if (ContentList == null || shouldRefreshAutomatically)
            {
                RefreshContentList();
            }
            else
            {
                FindAndDownloadAd(true);
            }
        }
        
        /// <summary>
        /// Destroys the scene instance and unloads the current bundle through RemoteBundleManager;
        /// each part is skipped when absent.
        /// </summary>
        public void UnloadAd()
        {
            if (activeAdObject != null)
            {
                GameObject.Destroy(activeAdObject);
                activeAdObject = null;
            }
            if(currentAdContent!=null)
            {
                RemoteBundleManager.Instance.Unload(currentAdContent.BundleToken, true);
                currentAdContent = null;
            }
        }
        
        /// <summary>
        /// Takes the first ad in list order that has content and whose conditional passes. Offline
        /// (isOnline false), it also requires content already downloaded. Returns true once a
        /// download is queued; the result arrives through ConcreteAdDownloadDelegate. ContentList
        /// must not be null here.
        /// </summary>
        private bool FindAndDownloadAd(bool isOnline)
        {
            if (downloadDelegate == null) downloadDelegate = new ConcreteAdDownloadDelegate(this);

            if (refreshAllTokens)
            {
                foreach (var adContent in ContentList)
                {
                    if (adContent.BundleToken != null) adContent.BundleToken.ExpireToken();
                }

                refreshAllTokens = false;
            }

            foreach(var ad in ContentList)
            {
                if (ad.HasContent && ad.CanShow)
                {
                    if (isOnline || ad.IsContentDownloaded)
                    {
                        loadingAdContent = ad;
                        ThreadingUtil.Instance.RunLater(ad.DownloadContent(downloadDelegate, RequestTimeout));
                        return true;
                    }
                }
            }

            // Only an online search reports failure here, with loadSuccessful true: the list
            // loaded but no ad qualified. ConcreteAdPoint does not log that case as an error.
            if(isOnline) OnAdLoadFailed("No available ad inventory", true);

            return false;
        }
        
        /// <summary>
        /// Unloads the previous ad unless the new one shares its bundle token. With the same token,
        /// any existing scene instance is kept, so Show reactivates it instead of instantiating
        /// again.
        /// </summary>
        private void OnAdLoadSucceeded()
        {
            if (currentAdContent == null || !currentAdContent.BundleToken.Equals(loadingAdContent.BundleToken)) UnloadAd();
            currentAdContent = loadingAdContent;
            loadingAdContent = null;
            loadingAd = false;
            if (AdLoadSucceeded != null)
            {
                AdLoadSucceeded(this, new AdLoadEventArgs(null, true));
            }
        }
        
        /// <summary>
        /// loadSuccessful is passed through unchanged: true means the list loaded but had no usable
        /// ad, false means a download failed.
        /// </summary>
        private void OnAdLoadFailed(string error, bool loadSuccessful)
        {
            loadingAd = false;
            if (AdLoadFailed != null)
            {
                AdLoadFailed(this, new AdLoadEventArgs(error, loadSuccessful));
            }
        }

        /// <summary>
        /// On a first show, records the ad's ID as lastAd and saves the list so the value persists.
        /// It then instantiates the bundle's main asset and, when the asset has a
        /// ConcreteAdDisplayer, passes this ad to it. If an instance already exists, after Hide or
        /// a reload with the same token, it is reactivated instead, with 0 passed in place of
        /// baseLayerOrder.
        /// </summary>
        public void Show(Vector2 position, int baseLayerOrder, string sortingLayer, int layer, Transform parent)
        {
            if(WillShow != null)
            {
                WillShow(this, new EventArgs());
            }
            if(activeAdObject != null)
            {
                activeAdObject.SetActive(true);
                SetupAd(position, 0, sortingLayer, layer, parent);
            }
            else
            {
                lastAd = currentAdContent.ID;
                SaveContentList();
                activeAdObject = GameObject.Instantiate(loadedAdBundle.mainAsset) as GameObject;
                var ad = activeAdObject.GetComponent<ConcreteAdDisplayer>();
                if(ad != null) ad.SetConcreteAd(this);
                SetupAd(position, baseLayerOrder, sortingLayer, layer, parent);
            }
        }
        
        /// <summary>
        /// Parents and positions the instance at a world position; a null sorting layer or a
        /// negative layer leaves those settings untouched. DidShow fires after placement on both
        /// paths of Show.
        /// </summary>
        private void SetupAd(Vector2 position, int baseLayerOrder, string sortingLayer, int layer, Transform parent)
        {
            activeAdObject.transform.SetParent(parent);
            activeAdObject.transform.position = position;
            if (sortingLayer != null) activeAdObject.SetSortingLayerRecursively(sortingLayer);
            if (layer >= 0) activeAdObject.SetLayerRecursively(layer);
            activeAdObject.AdjustSortingOrderRecursively(baseLayerOrder);
            if(DidShow != null)
            {
                DidShow(this, new EventArgs());
            }
        }
        
        /// <summary>
        /// Only deactivates the instance; it and the bundle stay loaded, so a later Show reuses
        /// them.
        /// </summary>
        public void Hide()
        {
            if (activeAdObject != null) activeAdObject.SetActive(false);
        }
        
        /// <summary>
        /// WillClose and DidClose bracket UnloadAd, so any later Show needs a new successful load
        /// first.
        /// </summary>
        public void CloseAd()
        {
            if(WillClose != null) WillClose(this, new EventArgs());
            UnloadAd();
            if(DidClose != null) DidClose(this, new EventArgs());
        }

        public void OnAdClicked(string action)
        {
            if (AdClicked != null) AdClicked(this, new AdClickedEventArgs(action));
        }

        /// <summary>
        /// Writes key/value pairs as UTF strings, key first; lastAd is sent as decimal text.
        /// </summary>
        protected override void WriteCustomRequestParameters(ExtendedDataOutputStream stream)
        {
            stream.WriteUTF("adPoint");
            stream.WriteUTF(AdPointName);
            stream.WriteUTF("lastAdID");
            stream.WriteUTF(lastAd.ToString());
        }

        protected override ConcreteAdContent GenerateContent(JSONObject obj, out string error)
        {
            return ConcreteAdContent.GenerateConcreteAd(obj, out error);
        }

        protected override string GetContentRequestURL()
        {
            return ConcreteAdURL;
        }

        protected override string GetContentTag()
        {
            return "ads";
        }

        protected override string GetContentPath()
        {
            // One file per ad point: for example, AdPointName "menu" gives the file menu.json in a
            // ConcreteAds folder under the persistent data path.
            return Path.Combine(Path.Combine(ApplicationUtils.PersistentDataPath, "ConcreteAds"), AdPointName + ".json");
        }

        public class AdLoadEventArgs : EventArgs
        {
            public readonly string Error;
            /// <summary>
            /// True when the list loaded but no ad qualified, false for download failures; always
            /// true on the success event.
            /// </summary>
            public bool LoadSuccessful;

            internal AdLoadEventArgs(string error, bool loadSuccessful)
            {
                Error = error;
                LoadSuccessful = loadSuccessful;
            }
        }

        public class AdClickedEventArgs : EventArgs
        {
            public readonly string ButtonAction;

            public AdClickedEventArgs(string action)
            {
                ButtonAction = action;
            }
        }
        
        /// <summary>
        /// Feeds bundle download callbacks back into the owning ConcreteAd's private state. One
        /// instance is created on first use and reused; progress reports are ignored.
        /// </summary>
        class ConcreteAdDownloadDelegate : IGetContentDelegate
        {
            ConcreteAd Parent;
            public ConcreteAdDownloadDelegate(ConcreteAd parent)
            {
                Parent = parent;
            }
            
            public void ContentRetrieved(AssetBundle bundle, RemoteContentToken cacheToken)
            {
                // Stored before OnAdLoadSucceeded, so AdLoadSucceeded listeners can call Show,
                // which instantiates from this bundle.
                Parent.loadedAdBundle = bundle;
                Parent.OnAdLoadSucceeded();
            }
            
            public void ContentNotRetrieved(string error)
            {
                Parent.OnAdLoadFailed(error, false);
            }
            
            public void Progress(float percent, int totalSizeInBytes) {}
        }
    }

    /// <summary>
    /// A list entry whose integer ID comes from "adID" and whose CanShow is decided by a
    /// Conditional built from the same JSON.
    /// </summary>
    public class ConcreteAdContent : ContentListItem
    {
        Conditional conditional;
        
        private ConcreteAdContent(JSONObject ad): base(ad)
        {
            // The number from GetNumber is truncated to an int by the cast.
            ID = (int)ad.GetNumber("adID");
            conditional = new Conditional(ad);
        }
        
        /// <summary>
        /// Returns null with a null error for null input, and null with an error message when
        /// "adID" is missing; otherwise builds the entry.
        /// </summary>
        public static ConcreteAdContent GenerateConcreteAd(JSONObject ad, out string error)
        {
            error = null;
            if (ad == null) return null;
            if (!ad.ContainsKey("adID"))
            {
                error = "No ad ID";
                return null;
            }
            return new ConcreteAdContent(ad);
        }

        public bool CanShow { get { return conditional.Evaluate(); } }

        /// <summary>
        /// Base fields are written first, then the conditional's, then adID, so adID overwrites any
        /// same-named key written earlier.
        /// </summary>
        public override JSONObject ToJSON(JSONObject obj = null)
        {
            obj = base.ToJSON(obj);
            obj = conditional.ToJSON(obj);
            obj["adID"] = new JSONValue(ID);
            return obj;
        }
    }
    
    /// <summary>
    /// Looked up on the root of the instantiated ad by Show, which passes the owning ConcreteAd in
    /// through SetConcreteAd.
    /// </summary>
    public class ConcreteAdDisplayer:MonoBehaviour
    {
        public ConcreteAd Ad { get; private set; }
        
        public virtual void SetConcreteAd(ConcreteAd ad)
        {
            Ad = ad;
        }

        /// <summary>
        /// Raises the ad's AdClicked event when an ad is set, then always forwards the action
        /// string to AdvertisingEvents with the ad as source.
        /// </summary>
        public virtual void PerformCustomAction(string action)
        {
            if (Ad != null)
            {
                Ad.OnAdClicked(action);
            }
            AdvertisingEvents.Instance.ActivateAdvertisingAction(Ad, action);
        }

        /// <summary>
        /// CloseAd runs UnloadAd, which destroys the ad instance that carries this component.
        /// </summary>
        public virtual void Close()
        {
            Ad.CloseAd();
        }
    }
    
    /// <summary>
    /// Owns one ConcreteAd for AdPointName and shows a loading indicator while it loads. It places
    /// the ad at AdLayerBase and shows StaticAd if loading fails.
    /// </summary>
    public class ConcreteAdPoint : MonoBehaviour
    {
        public string AdPointName;
        public GameObject LoadingIndicator;
        public GameObject StaticAd;
        public GameObject AdLayerBase;
        public bool OnlyLoadOnce;
        public float RequestTimeout = float.PositiveInfinity;

        /// <summary>
        /// Process-wide set of ad point names. With OnlyLoadOnce, only the first ConcreteAdPoint
        /// for a name refreshes the list; later ones use the saved list.
        /// </summary>
        static HashSet<string> AdsToNotRefresh = new HashSet<string>();

        ConcreteAd ad;

        void Awake()
        {
            // Without an explicit base, the ad takes its position, layer and sorting from this
            // object.
            if (AdLayerBase == null) AdLayerBase = gameObject;
        }

        void Start()
        {
            if (StaticAd != null) StaticAd.SetActive(false);
            if (LoadingIndicator != null) LoadingIndicator.SetActive(true);

            // Short-circuits: Add runs only when OnlyLoadOnce is set, and it returns true only the
            // first time a name is added.
            var refreshAutomatically = !OnlyLoadOnce || AdsToNotRefresh.Add(AdPointName);
            ad = new ConcreteAd(AdPointName, refreshAutomatically);
            ad.AdLoadFailed += HandleAdLoadFailed;
            ad.AdLoadSucceeded += HandleAdLoadSucceeded;
            RequestAd();
        }

        public ConcreteAd Ad { get { return ad; } }

        /// <summary>
        /// Marks tokens for expiry, then forces a list download; if one is already running, the
        /// second call does nothing.
        /// </summary>
        public void RefreshAds()
        {
            ad.RefreshContentTokens();
            ad.RefreshContentList();
        }

        public void RequestAd() { ad.RequestAd(); }

        /// <summary>
        /// Sorting layer and order come from a Renderer on AdLayerBase, else from a ControlLayer,
        /// else none and 0. The ad is placed at AdLayerBase's position and layer, and parented to
        /// this object.
        /// </summary>
        void HandleAdLoadSucceeded(object sender, ConcreteAd.AdLoadEventArgs e)
        {
            if (LoadingIndicator != null) LoadingIndicator.SetActive(false);

            string sortingLayer;
            int baseLayerOrder;

            var renderer = AdLayerBase.GetComponent<Renderer>();
            if (renderer != null)
            {
                sortingLayer = renderer.sortingLayerName;
                baseLayerOrder = renderer.sortingOrder;
            }
            else
            {
                var controlLayer = AdLayerBase.GetComponent<ControlLayer>();
                if(controlLayer != null)
                {
                    sortingLayer = controlLayer.layerName;
                    baseLayerOrder = controlLayer.orderInLayer;
                }
                else
                {
                    sortingLayer = null;
                    baseLayerOrder = 0;
                }
            }

            ad.Show(AdLayerBase.transform.position, baseLayerOrder, sortingLayer, AdLayerBase.layer, transform);
        }

        void HandleAdLoadFailed(object sender, ConcreteAd.AdLoadEventArgs e)
        {
            if (LoadingIndicator != null) LoadingIndicator.SetActive(false);

            // No log when LoadSuccessful is true, that is, when the list simply had no qualifying
            // ad.
            if(!e.LoadSuccessful) Debug.LogError("Failed to load ad for " + AdPointName + ": " + e.Error);

            if (StaticAd != null) StaticAd.SetActive(true);
        }
    }
    
    /// <summary>
    /// Singleton dispatcher for ad button actions; a subscriber may set Handled to replace the
    /// built-in behaviour of a known action type.
    /// </summary>
    public class AdvertisingEvents
    {
        private AdvertisingEvents(){}
		
		private static AdvertisingEvents instance = new AdvertisingEvents();
		
		public static AdvertisingEvents Instance { get { return instance;} }
		
		public event EventHandler<AdvertisingOpenURLEventArgs> OpenURLAction;
        public event EventHandler<AdvertisingOpenStoreEventArgs> OpenStoreAction;
        public event EventHandler<AdvertisingActionEventArgs> RateAction;
        public event EventHandler<AdvertisingPurchaseEventArgs> PurchaseAction;
		public event EventHandler<AdvertisingPurchaseEventArgs> PurchaseNonconsumableAction;
		public event EventHandler<AdvertisingAppEventArgs> AppAction;
        
        public bool ActivateAdvertisingAction(object sourceObj, string action)
        {
            if (string.IsNullOrEmpty(action)) return false;

            var actionParts = action.Split(new[] { ':' }, 2);
            string type, info;

            if(actionParts.Length != 2)
            {
                type = action;
                info = string.Empty;
            }
            else
            {
                type = actionParts[0];
                info = actionParts[1];
            }

            // Info of the form ';' plus a separator character holds per-platform values. For
            // ";|ios=a;|android=b", the separator is '|', the marker ";|android=" is found and no
            // later ";|" exists, so info becomes "b". Without an android marker, info is left
            // whole, prefix included.
            if (info.StartsWith(";") && info.Length > 1)
            {
                var separator = info[1];
                var androidSeperator = ";"+separator+"android=";
                
                var startIndex = info.IndexOf(androidSeperator);
                if (startIndex >= 0)
                {
                	int afterSepIdx = startIndex+androidSeperator.Length;
                	int endIndex = info.IndexOf(";"+separator, afterSepIdx);
                	// No more separator
                	if(endIndex < 0) endIndex = info.Length;
                    info = info.Substring(afterSepIdx, endIndex - afterSepIdx);
                }
            }
            
            // Each known type first offers the event to subscribers and runs its default only when
            // none set Handled.
            switch (type)
            {
                case "OpenURL":
                    if(!OnAdvertisingAction(OpenURLAction, new AdvertisingOpenURLEventArgs(sourceObj, info)))
                    {
                        Application.OpenURL(info);
                    }
                    break;
                case "OpenStore":
                    if (!OnAdvertisingAction(OpenStoreAction, new AdvertisingOpenStoreEventArgs(sourceObj, info)))
                    {
                        Rebar.Analytics.ConcreteAnalytics.GetAppInstanceManager().AppVariation.Store.OpenStore(info);
                    }
                    break;
                case "Rate":
                    if(!OnAdvertisingAction(RateAction, new AdvertisingActionEventArgs(sourceObj, type, info)))
                    {
                        RatingsPromptManager.Instance.ShowRatingsPromptMessage(true);
                    }
                    break;
                case "Purchase":
                    if(!OnAdvertisingAction(PurchaseAction, new AdvertisingPurchaseEventArgs(sourceObj, type, info)))
                    {
                        IAP.purchaseConsumableProduct(info);
                    }
                    break;
                case "PurchaseNonconsumable":
                    if(!OnAdvertisingAction(PurchaseNonconsumableAction, new AdvertisingPurchaseEventArgs(sourceObj, type, info)))
                    {
                        IAP.purchaseNonconsumableProduct(info);
                    }
                    break;
                default:
                    // Unknown types have no default; the return value tells the caller whether the
                    // app handled the action.
                    return OnAdvertisingAction(AppAction, new AdvertisingAppEventArgs(sourceObj, type, info));
            }
            return true;
        }

        /// <summary>
        /// Returns the Handled flag from the args, which stays false when there are no subscribers,
        /// so the caller's fallback runs.
        /// </summary>
        protected virtual bool OnAdvertisingAction<T>(EventHandler<T> handler, T e)
            where T : AdvertisingActionEventArgs
        {
            bool hasHandler = handler != null && handler.GetInvocationList().Length > 0;
            if (hasHandler)
            {
                handler(this, e);
            }
            return e.Handled;
        }


        public class AdvertisingActionEventArgs : EventArgs
        {
            internal AdvertisingActionEventArgs(object sourceObj, string type, string info)
            {
                SourceObject = sourceObj;
                ActionType = type;
                ActionInfo = info;
            }

            public object SourceObject { get; private set; }
            protected string ActionType { get; private set; }
            protected string ActionInfo { get; private set; }
            /// <summary>
            /// Set by a subscriber to suppress the built-in action for this event.
            /// </summary>
            public bool Handled { get; set; }
        }

        public class AdvertisingOpenURLEventArgs : AdvertisingActionEventArgs
        {
            internal AdvertisingOpenURLEventArgs(object sourceObj, string url) : base(sourceObj, "OpenURL", url) { }
            public string URL { get { return ActionInfo; } }
        }

        public class AdvertisingOpenStoreEventArgs : AdvertisingActionEventArgs
        {
            internal AdvertisingOpenStoreEventArgs(object sourceObj, string identifier = null) : base(sourceObj, "OpenStore", identifier) { }
            public string Identifier { get { return ActionInfo; } }
        }

        public class AdvertisingPurchaseEventArgs : AdvertisingActionEventArgs
        {
            internal AdvertisingPurchaseEventArgs(object sourceObj, string actionName, string productId = null) : base(sourceObj, actionName, productId) { }
            public string ProductId { get { return ActionInfo; } }
        }
        
        public class AdvertisingAppEventArgs : AdvertisingActionEventArgs
        {
            internal AdvertisingAppEventArgs(object sourceObj, string actionName, string actionInfo) : base(sourceObj, actionName, actionInfo) { }
            /// <summary>
            /// Re-exposes the protected ActionType and ActionInfo as public, since app-defined
            /// actions need the raw type and info.
            /// </summary>
            public new string ActionType { get { return base.ActionType; } }
            public new string ActionInfo { get { return base.ActionInfo; } }
        }
    }
}
