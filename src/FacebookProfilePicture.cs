using System;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine;
using Rebar.Saving;
using Rebar.Util;

/// <summary>
/// Loads profile pictures for the signed-in user and for other users, with an LRU cache and a cap
/// on parallel Graph requests.
/// </summary>
public class FacebookProfilePicture {

    /// <summary>
    /// Same user at two sizes gives two separate cache entries.
    /// </summary>
    private struct CacheKey {
        public readonly string User;
        public readonly int Size;

        public CacheKey(string user, int size) {
            User = user;
            Size = size;
        }

        public override bool Equals(object obj) {
            if (obj is CacheKey) {
                CacheKey key = (CacheKey)obj;
                return User == key.User && Size == key.Size;
            }
            return false;
        }
        public bool Equals(CacheKey other) {
            return User == other.User && Size == other.Size;
        }
        /// <summary>
        /// User must be non-null, or hashing the key throws.
        /// </summary>
        public override int GetHashCode() {
            return User.GetHashCode() + Size.GetHashCode() * 13;
        }

        public static bool operator ==(CacheKey a, CacheKey b) {
            return a.User == b.User && a.Size == b.Size;
        }

        public static bool operator !=(CacheKey a, CacheKey b) {
            return !(a == b);
        }
    }

    private class CacheEntry {
        public readonly CacheKey Key;
        public readonly UnityEngine.Sprite Value;

        public CacheEntry(CacheKey key, UnityEngine.Sprite value) {
            Key = key;
            Value = value;
        }
    }

    /// <summary>
    /// Once a 161st entry is added, the least recently used one is dropped.
    /// </summary>
    private const int CacheSize = 160;
    /// <summary>
    /// Further requests wait in waitingRequests until a running one finishes.
    /// </summary>
    private const int MaxSimultaneousRequests = 10;

    private static Sprite loggedInProfileSprite;                    //The profile picture of the local user, cached. Discard during sign-out.
    private static bool listeningForSignOut = false;                //If true, loggedInProfileSprite will get discarded when the user signs out.
    private static List<Action<Sprite>> callbacks;                  //Callbacks waiting for the local user's profile picture
    
    //Cache for profile other profile pictures, from friends lists etc.
    private static Dictionary<CacheKey, LinkedListNode<CacheEntry>> cachedFacebookPictures = new Dictionary<CacheKey, LinkedListNode<CacheEntry>>();      //Map cache keys to cached images
    private static LinkedList<CacheEntry> cacheItems = new LinkedList<CacheEntry>();                                                                    //Cached images that we can drop when low on memory, first = newest
    private static Dictionary<CacheKey, List<Action<Sprite>>> loadingPictures = new Dictionary<CacheKey, List<Action<Sprite>>>();                       //Callbacks for an image that's currently being loaded from FB
    private static List<Action<Action>> waitingRequests = new List<Action<Action>>();                                                                   //Avatar requests that are waiting to launch
    private static int runningRequests = 0;                                                                                                             //How many requests are in progress

    /// <summary>
    /// Gets our Facebook profile picture. The picture object may not ever be cached because we're not allowed to
    /// check for permission, but this function will try to cache it if it can.
    /// </summary>
    /// <param name="callback">Callback that gets the profile picture, like head.Sprite = SpriteCache.GetProfilePicture</param>
    public static void GetPicture(Action<Sprite> callback)
    {
        if (callback == null) {
            return;
        }
        if (IdentityProviderFacebook.Instance.AuthenticationState != IdentityProvider.State.Authenticated) {
            callback.Invoke(null);
            return;
        }
        if (loggedInProfileSprite != null) {
            callback.Invoke(loggedInProfileSprite);
            return;
        }
        if (!listeningForSignOut) {
            StartListeningForSignOut();
        }

        // A non-null list means a fetch is already in flight; the caller just joins it, so one
        // Graph call serves all waiters.
        if (callbacks != null) {
            callbacks.Add(callback);
        } else {
            callbacks = new List<Action<Sprite>>();
            callbacks.Add(callback);

            // Scales from a 1600 px tall design; e.g. on a 1080 px screen the request is
            // (int)(219.6222 * 0.675) = 148 px.
            float avatarScale = Screen.height / 1600f;
            int requestWidth = (int)((219.6222f * avatarScale));		//This will be the name avatar, we don't know how big.
            FB.API("/me/picture?width=" + requestWidth + "&height=" + requestWidth, HttpMethod.GET, delegate (IGraphResult result) //Request medium size, unknown cost
            {
                var error = result.Error;
                if (!string.IsNullOrEmpty(error)) {
                    Debug.LogError("Error fetching facebook profile picture:" + error);
                }
                var tex = result.Texture;
                if (tex == null) {
                    // A failed load leaves the sprite null, so the next call tries again.
                    loggedInProfileSprite = null;
                } else {
                    // PPU is chosen so the sprite shows at the size of a 512 px design asset
                    // whatever width Facebook returned; e.g. at scale 1 a 256 px texture gets 100
                    // * 256 / 512 = 50 PPU.
                    int unityDefaultSize = (int)(LocalAssetBundleLoader.DefaultAssetBundleScale * 512f);
                    float unityDefaultPPU = 100 * LocalAssetBundleLoader.DefaultAssetBundleScale;
                    float requestedSize = Mathf.Max(tex.width, tex.height);
                    float pixelsPerUnit = unityDefaultPPU * requestedSize / unityDefaultSize;
                    loggedInProfileSprite = Sprite.Create(tex, new Rect(0, 0, (int)tex.width, (int)tex.height), new Vector2(0.5f, 0.5f), pixelsPerUnit);
                }
                // The list is detached before the callbacks run, so a callback that calls
                // GetPicture again starts a new fetch instead of adding to a list being iterated.
                var callbacksNow = callbacks;
                callbacks = null;
                foreach (var callback2 in callbacksNow) {
                    callback2.Invoke(loggedInProfileSprite);
                }
            });
        }
    }

    static void StartListeningForSignOut()
    {
        listeningForSignOut = true;
        NotificationCenter.DefaultCenter.AddObserver(FacebookAuthenticationChanged, "IdentityProviderAuthenticationChangedNotification", IdentityProviderFacebook.Instance);
    }

    static void FacebookAuthenticationChanged(Notification note)
    {
        if (IdentityProviderFacebook.Instance.AuthenticationState != IdentityProvider.State.Authenticated) {
            // Cleared so the next user does not get the previous user's picture; callbacks already
            // waiting are left alone.
            loggedInProfileSprite = null;
        }
    }

    /// <summary>
    /// Gets a profile picture from Facebook. The first time, it will make FB API calls, but afterwards
    /// it may be possible to get a cached image. There is no guaranteed behavior for cache misses--
    /// sometimes it will make another API call, sometimes not. All calls are deduplicated, but be careful
    /// to avoid spamming FB with API calls even if you want it to update the UI later.
    /// </summary>
    /// <param name="user">User ID to get the image for.</param>
    /// <param name="requestedSize">Approximate desired size of UI element, or -1 to query user for photos marked as 'profile photos' and return the first one</param>
    /// <param name="designSize">The size at which a sprite of this size will appear after scaling to Unity's reference resolution. Ignored if size = -1.</param>
    /// <param name="callback">Called with the image when ready.</param>
    public static void FetchFacebookPicture(string user, int requestedSize, int designSize, Action<UnityEngine.Sprite> callback)
    {
        if (callback == null) {
            return;
        }
        // Looked up under the unscaled requestedSize, so the cache is shared across screen sizes.
        var key = new CacheKey(user, requestedSize);
        Sprite image = GetFromCache(key);
        if (image != null) {
            callback.Invoke(image);
            return;
        }
        List<Action<Sprite>> callbacksThisPicture;
        // Deduplicates: callers asking for a key that is already loading are added to its callback
        // list.
        if (loadingPictures.TryGetValue(key, out callbacksThisPicture)) {           // If already requesting this image, wait for it
            callbacksThisPicture.Add(callback);
        } else {
            callbacksThisPicture = new List<Action<Sprite>>();
            callbacksThisPicture.Add(callback);
            loadingPictures.Add(key, callbacksThisPicture);

            // If not already requesting, queue up a request
            float avatarScale = Screen.height / 1600f;
            // E.g. requestedSize 200 on a 1080 px screen asks Facebook for 135 px.
            int requiredSize = (int)(requestedSize * avatarScale);
            QueueRequest((Action requestFinished) =>
            {
                FB.API("/" + user + "/picture?width=" + requiredSize + "&height=" + requiredSize, HttpMethod.GET, delegate (IGraphResult result)
                {
                    // The slot is released first so queued requests keep moving even if the code
                    // below throws.
                    requestFinished.Invoke();
                    var error = result.Error;
                    if (!string.IsNullOrEmpty(error)) {
                        Debug.LogError("Error fetching facebook profile picture:" + error);
                    }
                    var tex = result.Texture;
                    if (tex == null) {
                        image = null;
                    } else {
                        // designSize of 0 makes the divisor 0 and gives an infinite pixelsPerUnit.
                        int unityDefaultSize = (int)(LocalAssetBundleLoader.DefaultAssetBundleScale * designSize);
                        float unityDefaultPPU = 100 * LocalAssetBundleLoader.DefaultAssetBundleScale;
                        float requestedSizePx = Mathf.Max(tex.width, tex.height);
                        float pixelsPerUnit = unityDefaultPPU * requestedSizePx / unityDefaultSize;
                        image = Sprite.Create(tex, new Rect(0, 0, (int)tex.width, (int)tex.height), new Vector2(0.5f, 0.5f), pixelsPerUnit);
                    }
                    // Failures are cached as null too; GetFromCache treats a null value as a miss,
                    // so the next call fetches again.
                    AddToCache(key, image);
                    var callbacksNow = callbacksThisPicture;
                    // Removed before the callbacks run, so a callback that requests the same key
                    // starts a fresh load.
                    loadingPictures.Remove(key);
                    foreach (var callback2 in callbacksNow) {
                        callback2.Invoke(image);
                    }
                });
            });
        }
    }

    private static void AddToCache(CacheKey key, Sprite value)
    {
        var e = new CacheEntry(key, value);                                                         //Prepare cache item
        // Re-adding a key replaces its index entry, but the old list node stays behind until it is
        // evicted.
        cachedFacebookPictures[key] = cacheItems.AddFirst(e);                                       //Add to index and list of recent entries
        // Evicting the last node removes its key from the index; if that key was re-added since,
        // its newer entry is removed from the index too.
        if (cacheItems.Count > CacheSize) {                                                         //Can we forget an old entry?
            LinkedListNode<CacheEntry> old = cacheItems.Last;
            cachedFacebookPictures.Remove(old.Value.Key);
            cacheItems.RemoveLast();
        }
    }

    private static Sprite GetFromCache(CacheKey key)
    {
        LinkedListNode<CacheEntry> node;
        if (cachedFacebookPictures.TryGetValue(key, out node)) {
            // Moving the node to the front keeps the list ordered newest-first for eviction.
            cacheItems.Remove(node);                                        //Mark as recently used
            cacheItems.AddFirst(node);
            return node.Value.Value;
        }
        return null;
    }

    private static void QueueRequest(Action<Action> request)
    {
        waitingRequests.Add(request);
        RunNextRequest();
    }

    /// <summary>
    /// Starts at most one request per call; each completion calls this again, so the queue drains
    /// in FIFO order.
    /// </summary>
    private static void RunNextRequest()
    {
        if (runningRequests < MaxSimultaneousRequests && waitingRequests.Count > 0) {        //We want to run a request
            Action<Action> request = waitingRequests[0];
            waitingRequests.RemoveAt(0);

            runningRequests += 1;
            // The callback passed in must be invoked exactly once; missing it keeps a slot busy
            // forever, calling it twice lets more than 10 requests run.
            request.Invoke(() =>                                                            //Pass the same function as the request, in the next step, we need it to tell us when the request is finished
            {
                runningRequests -= 1;
                RunNextRequest();
            });
        }
    }
}
