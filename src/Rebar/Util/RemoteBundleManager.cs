/*
 * Fetches Unity asset bundles from a remote content service through one shared instance. Each
 * bucket and content name pair, keyed as "bucket content", maps to a token holding the bundle URL,
 * version and CRC. Tokens are read lazily from a JSON file in persistent storage and rewritten
 * whenever they change, while loaded bundles are held per token in memory. GetContentAsync moves
 * onto the Unity main thread and starts GetContentCoroutine, which downloads a token when none is
 * stored or it has expired, then hands off to DownloadBundle. Concurrent requests for one key
 * share a single fetch, and all their listeners receive its outcome.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.IO;

namespace Rebar.Util
{
  public class RemoteBundleManager
  {
    private const string ContentRequestURL = "https://content-service.example/content";

    private static RemoteBundleManager instance = new RemoteBundleManager();
    public static RemoteBundleManager Instance { get { return instance; } }
    private RemoteBundleManager() { }

    /// <summary>
    /// Null until first needed; each method that touches it fills it from the file on first use.
    /// </summary>
    private Dictionary<string, RemoteContentToken> tokens;
    /// <summary>
    /// Bundles held in memory, keyed by token value equality; DownloadBundle reuses an entry
    /// instead of downloading again.
    /// </summary>
    private Dictionary<RemoteContentToken, AssetBundle> loadedBundles = new Dictionary<RemoteContentToken, AssetBundle>();
    /// <summary>
    /// Callbacks waiting on a fetch, keyed like tokens; the first entry in each list belongs to the
    /// coroutine doing the fetch.
    /// </summary>
    private Dictionary<string, List<IGetContentDelegate>> downloadListeners;

    private static string GetTokensFilePath()
    {
      return Path.Combine(ApplicationUtils.PersistentDataPath, "downloadedBundles.json");
    }

    /// <summary>
    /// The map is replaced with an empty one before reading, so a missing or unparsable file leaves
    /// an empty map rather than null, and the file is not read again on later calls.
    /// </summary>
    private void ReadTokensFromFile()
    {
      tokens = new Dictionary<string, RemoteContentToken>();
      string tokensFilePath = GetTokensFilePath();
      if (!File.Exists(tokensFilePath))
        return;

      JSONObject tokensJSON;
      try
      {
        tokensJSON = JSONObject.Parse(File.ReadAllText(GetTokensFilePath()));
      } catch (Exception e)
      {
        Debug.LogError("Error reading remote bundle token file: " + e);
        return;
      }
      if (tokensJSON == null)
        return;

      // Entries that do not produce a token are left out without dropping the rest.
      foreach (KeyValuePair<string, JSONValue> entry in tokensJSON)
      {
        string tokenError;
        RemoteContentToken token = RemoteContentToken.GenerateToken(entry.Value.Obj, out tokenError);
        if (token != null)
          tokens[entry.Key] = token;
      }
    }

    /// <summary>
    /// Rewrites the whole map as one JSON object with the same keys ReadTokensFromFile expects;
    /// nothing is written before the map has been loaded.
    /// </summary>
    private void WriteTokensToFile()
    {
      if (tokens == null)
        return;

      string path = GetTokensFilePath();

      JSONObject tokensJSON = new JSONObject();
      foreach (KeyValuePair<string, RemoteContentToken> entry in tokens)
        tokensJSON[entry.Key] = entry.Value.ToJSON();

      File.WriteAllText(path, tokensJSON.ToString());
    }

    public string DefaultBucket { get; set; }

    public RemoteContentToken GetTokenForContent(RemoteContentIdentifier RCI)
    {
      if (RCI == null)
        return null;
      if (String.IsNullOrEmpty(RCI.ContentName))
        return null;

      if (tokens == null)
      {
        ReadTokensFromFile();
      }
      // Example: a null bucket, DefaultBucket "main" and content "hero" give the key "main hero";
      // the other methods here build the same format, so all of them must stay in step.
      string key = (RCI.BucketName ?? DefaultBucket) + " " + RCI.ContentName;
      return tokens.Get(key, null);
    }

    /// <summary>
    /// A null token removes the entry and rewrites the file only if something was removed;
    /// otherwise the token is stored, its bundle is recorded and the file is rewritten.
    /// </summary>
    private void SetTokenForContent(RemoteContentToken token, AssetBundle bundle, string bucketName, string contentName)
    {
      if (tokens == null)
      {
        ReadTokensFromFile();
      }
      string key = bucketName + " " + contentName;
      if (token == null)
      {
        bool wasRemoved = tokens.Remove(key);
        if (!wasRemoved)
          return;
      }
      else
      {
        tokens[key] = token;
        loadedBundles[token] = bundle;
      }
      WriteTokensToFile();
    }

    /// <summary>
    /// Finds the key by token value, removes the first match, rewrites the file, then unloads any
    /// bundle loaded for that token.
    /// </summary>
    private void RemoveToken(RemoteContentToken token, bool unloadAllLoadedObjects)
    {
      if (tokens == null)
      {
        ReadTokensFromFile();
      }
      string key = null;
      foreach (KeyValuePair<string, RemoteContentToken> entry in tokens)
      {
        if (entry.Value.Equals(token))
        {
          key = entry.Key;
          break;
        }
      }
      if (key != null)
        tokens.Remove(key);
      WriteTokensToFile();

      AssetBundle bundle = loadedBundles.Get(token, null);
      if (bundle != null)
        bundle.Unload(unloadAllLoadedObjects);
    }


    public bool IsCached(RemoteContentToken token)
    {
      // A null token from an unknown identifier gives false, as does an expired token.
      return token != null && !token.IsExpired && Caching.IsVersionCached(token.URL, token.version);
    }

    public bool IsCached(RemoteContentIdentifier RCI)
    {
      return IsCached(GetTokenForContent(RCI));
    }

    public void Use(RemoteContentToken token)
    {
      if (token != null)
        Caching.MarkAsUsed(token.URL, token.version);
    }

    public void Delete(RemoteContentToken token, bool unloadAllLoadedObjects)
    {
      if (token == null)
        return;

      string originalFileName = Path.GetFileName(token.URL);
      string fileURL = "http://127.0.0.1/" + originalFileName;
      WWW deleteResponse = WWW.LoadFromCacheOrDownload(fileURL, token.version, token.crc + 1);

      RemoveToken(token, unloadAllLoadedObjects);
    }

    public void Refresh(RemoteContentToken token)
    {
      // With the token gone, the next request for this content finds none and fetches a fresh one.
      RemoveToken(token, true);
    }

    public void RecheckTokenForContent(RemoteContentIdentifier rci)
    {
      RemoteContentToken token = GetTokenForContent(rci);
      if (token != null)
      {
        ThreadingUtil.Instance.RunLater(RedownloadToken(token, rci.BucketName, rci.ContentName), 0);
      }
    }

    public void Unload(RemoteContentToken token, bool unloadAllLoadedObjects)
    {
      AssetBundle bundle;
      if (loadedBundles.TryGetValue(token, out bundle))
      {
        bundle.Unload(unloadAllLoadedObjects);
        loadedBundles.Remove(token);
      }
    }


    public void GetContentAsync(RemoteContentIdentifier RCI, IGetContentDelegate callback, float timeout = float.PositiveInfinity)
    {
      // Coroutines start only on the main thread; from any other thread the call is queued there
      // and re-enters this method.
      if (ThreadingUtil.Instance.IsMainThread)
      {
        ThreadingUtil.Instance.RunLater(GetContentCoroutine(RCI, callback, timeout), 0);
      }
      else
      {
        ThreadingUtil.Instance.RunOnUnityMainThread(() =>
        {
          GetContentAsync(RCI, callback, timeout);
        }, 0);
      }
    }

    /// <summary>
    /// Returns true when the caller should do the fetch. Example: A asks for "main hero" first and
    /// gets true; B then gets false and is appended, receiving A's result; when A's coroutine
    /// registers again in DownloadBundle it is at index 0 and gets true.
    /// </summary>
    private bool RegisterListener(string listenerListKey, IGetContentDelegate callback)
    {
      if (downloadListeners == null)
        downloadListeners = new Dictionary<string, List<IGetContentDelegate>>();
      List<IGetContentDelegate> listeners;
      if (downloadListeners.TryGetValue(listenerListKey, out listeners))
      {
        int index = listeners.IndexOf(callback);
        if (index >= 0)
        { // If you're already registered, don't fetch again.
          return (index == 0); // Unless you're the first one... this happens after a token refresh
        }
        listeners.Add(callback);
        return false;
      }
      else
      {
        listeners = new List<IGetContentDelegate>();
        listeners.Add(callback);
        downloadListeners[listenerListKey] = listeners;
        return true;
      }
    }

    /// <summary>
    /// Expects RegisterListener to have created the map. Final results clear the list so the next
    /// request starts a new fetch; progress updates keep it.
    /// </summary>
    private void CallAllListeners(string listenerListKey, Action<IGetContentDelegate> action, bool removeWhenDone)
    {
      List<IGetContentDelegate> listeners;
      if (downloadListeners.TryGetValue(listenerListKey, out listeners))
      {
        foreach (var item in listeners)
          action(item);

        if (removeWhenDone)
          downloadListeners.Remove(listenerListKey);
      }
    }


    /// <summary>
    /// The response text is the token JSON that GenerateToken parses.
    /// </summary>
    private static WWW BeginTokenDownload(string bucketName, string contentName)
    {
      WWWForm form = new WWWForm();
      form.AddField("bucketName", bucketName);
      form.AddField("contentName", contentName);
      form.AddField("screenWidth", Screen.width);
      form.AddField("screenHeight", Screen.height);
      form.AddField("platform", "android");
      return new WWW(ContentRequestURL, form);
    }

    public System.Collections.IEnumerator GetContentCoroutine(RemoteContentIdentifier RCI, IGetContentDelegate listener, float timeout = float.PositiveInfinity)
    {
      if (listener == null)
      {
        Debug.LogError("A listener must be provided for fetching a remote asset bundle.");
        yield break;
      }
      string bucketName = RCI.BucketName ?? DefaultBucket;
      string contentName = RCI.ContentName;
      if (String.IsNullOrEmpty(bucketName) || String.IsNullOrEmpty(contentName))
      {
        listener.ContentNotRetrieved("Empty bucket or content name");
        yield break;
      }
      string listenerListKey = bucketName + " " + contentName;
      if (!RegisterListener(listenerListKey, listener))
        yield break;

      RemoteContentToken token = GetTokenForContent(RCI);
      WWW tokenResponse = default(WWW);
      string error;
      if (token == null || token.IsExpired)
      { // Download token.
        tokenResponse = BeginTokenDownload(bucketName, contentName);
        // Each frame subtracts its deltaTime, and what remains passes to the bundle download: 10
        // seconds with 3 spent here leaves 7.
        while (!tokenResponse.isDone && (timeout -= Time.deltaTime) >= 0)
          yield return null;

        if (!tokenResponse.isDone)
        {
          CallAllListeners(listenerListKey, (callback) =>
          {
            callback.ContentNotRetrieved("Timeout downloading token for " + RCI);
          }, true);
          yield break;
        }
        // Every failure notifies and clears all listeners for this key, so a later request can
        // retry.
        if (!String.IsNullOrEmpty(tokenResponse.error))
        {
          CallAllListeners(listenerListKey, (callback) =>
          {
            callback.ContentNotRetrieved(tokenResponse.error);
          }, true);
          yield break;
        }

        RemoteContentToken newToken = RemoteContentToken.GenerateToken(tokenResponse.text, out error);
        if (newToken == null || !String.IsNullOrEmpty(error))
        {
          CallAllListeners(listenerListKey, (callback) =>
          {
            callback.ContentNotRetrieved(error);
          }, true);
          yield break;
        }

        // Update token.
        if (token != null && !newToken.Equals(token))
          Delete(token, false);
        // A different old token was deleted above without unloading its objects; the new token
        // reaches the map only after DownloadBundle succeeds.
        token = newToken;
      }

      // Download the asset bundle.
      var finalDownload = DownloadBundle(RCI, token, listener, timeout);
      // Forwards each value DownloadBundle yields, so its waits run inside this coroutine.
      while (finalDownload.MoveNext())
        yield return finalDownload.Current;
    }

    /// <summary>
    /// Checks the service without any listener. Every failure ends silently, and only a token that
    /// differs from the stored one triggers Refresh. The new token is not stored here.
    /// </summary>
    private System.Collections.IEnumerator RedownloadToken(RemoteContentToken token, string bucketName, string contentName, float timeout = float.PositiveInfinity)
    {
      if (token == null)
        yield break;
      if (bucketName == null)
        bucketName = DefaultBucket;
      if (String.IsNullOrEmpty(bucketName) || String.IsNullOrEmpty(contentName))
        yield break;

      WWW tokenResponse = BeginTokenDownload(bucketName, contentName);
      while (!tokenResponse.isDone && (timeout -= Time.deltaTime) >= 0)
        yield return null;

      if (!tokenResponse.isDone)
        yield break;
      if (!String.IsNullOrEmpty(tokenResponse.error))
        yield break;

      string error;
      RemoteContentToken newToken = RemoteContentToken.GenerateToken(tokenResponse.text, out error);
      if (newToken == null || !String.IsNullOrEmpty(error))
        yield break;

      // Update token.
      if (token != null && !newToken.Equals(token))
        Refresh(token);
    }

    // Assumes a valid RCI and token.
    public System.Collections.IEnumerator DownloadBundle(RemoteContentIdentifier RCI, RemoteContentToken token, IGetContentDelegate aCallback, float timeout = float.PositiveInfinity)
    {
      // Registering again lets the coroutine whose listener is first in the list continue; another
      // caller arriving mid-fetch is only queued.
      string bucketName = RCI.BucketName ?? DefaultBucket;
      string contentName = RCI.ContentName;
      string listenerListKey = bucketName + " " + contentName;
      if (!RegisterListener(listenerListKey, aCallback))
        yield break;

      AssetBundle bundle = loadedBundles.Get(token, null);
      if (bundle != null)
      { // Hey, we're done already...
        Use(token);
      }
      else
      { // Request file.
        WWW contentResponse;
        // With a CRC, Unity checks the downloaded data against it; without one, only the URL and
        // version identify the cached copy.
        if (token.hasCRC)
          contentResponse = WWW.LoadFromCacheOrDownload(token.URL, token.version, token.crc);
        else
          contentResponse = WWW.LoadFromCacheOrDownload(token.URL, token.version);

        // Timeout counts only waits without progress: with progress 0.2 before a 0.1 s wait and
        // 0.3 after, nothing is deducted, while 0.3 both times deducts the waited time.
        float lastProgress = -1;
        while (true)
        {
          // Listeners hear progress about every 0.1 seconds, with contentSize -1 when the service
          // gave none.
          CallAllListeners(listenerListKey, (callback) =>
          {
            callback.Progress(contentResponse.progress, token.contentSize);
          }, false);
          lastProgress = contentResponse.progress;

          // Note that this go at least .1 seconds between checks. 
          float waitStart = Time.time;
          if (!contentResponse.isDone)
            yield return new WaitForSeconds(0.1f);

          // break when it's done.
          if (contentResponse.isDone)
            break;

          // Keep going if we've made progress.
          if (contentResponse.progress > lastProgress)
            continue;

          // Check for timeout.
          if ((timeout -= Time.time - waitStart) < 0)
            break;
        }

        if (!contentResponse.isDone)
        {
          CallAllListeners(listenerListKey, (callback) =>
          {
            callback.ContentNotRetrieved("Timeout downloading bundle for " + token);
          }, true);
          yield break;
        }

        if (!String.IsNullOrEmpty(contentResponse.error))
        {
          CallAllListeners(listenerListKey, (callback) =>
          {
            callback.ContentNotRetrieved(contentResponse.error);
          }, true);
          yield break;
        }

        bundle = contentResponse.assetBundle;
      } // End of else (if the bundle's not loaded already)

      if (bundle == null)
      {
        CallAllListeners(listenerListKey, (callback) =>
        {
          callback.ContentNotRetrieved("Response did not contain a valid asset bundle");
        }, true);
      }
      else
      {
        // Keep track of it!
        SetTokenForContent(token, bundle, bucketName, contentName);
        // The token is persisted and the bundle recorded before any callback runs; a final
        // Progress of 1 precedes ContentRetrieved.
        CallAllListeners(listenerListKey, (callback) =>
        {
          callback.Progress(1, token.contentSize);
        }, false);
        CallAllListeners(listenerListKey, (callback) =>
        {
          callback.ContentRetrieved(bundle, token);
        }, true);
      }
    }

  }
}
