/*
 * Keeps a static cache of the signed-in user's Facebook permission statuses. RefreshPermissions
 * fills it through a Graph API call to /me/permissions, and GetStatus reads it synchronously.
 * RefreshPermissions checks authentication and registers a one-time sign-out listener, then
 * FetchPermissions replaces the cache only when the response parses. On sign-out the listener
 * empties the cache, so lookups fall back to Unknown.
 */
using System;
using System.Collections.Generic;
using Rebar.Util;
using Facebook.Unity;
using Rebar.Saving;


/// <summary>
/// This class allows us know if we have particular FB permissions. Keep in mind, the results of these
/// requests are cached; if you want to know of permissions have changed, you need to call RefreshPermissions.
/// </summary>
public class FacebookPermissions : UnityEngine.MonoBehaviour {
    /// <summary>
    /// Other covers any status string besides granted and declined, including a missing one.
    /// GetStatus returns Unknown only when no cached entry exists.
    /// </summary>
    public enum Status {
        Granted,
        Declined,
        Other,
        Unknown
    };

    public class Permission {
        public string Name;
        public FacebookPermissions.Status Status;
    }

    /// <summary>
    /// Keeps the sign-out observer from being registered more than once; it is never unregistered.
    /// </summary>
    static bool listeningForSignOut = false;
    static Dictionary<string, Permission> Permissions;

    public static Status GetStatus(string permissionName)
    {
        Permission perm;
        if (Permissions != null && Permissions.TryGetValue(permissionName, out perm)) {
            return perm.Status;
        }
        return Status.Unknown;
    }

    /// <summary>
    /// Gets/re-caches FB's permission grants.
    /// </summary>
    /// <param name="callback">Callback that gets an array of permissions, or null if there's an error.</param>
    public static void RefreshPermissions(Action<Permission[]> callback)
    {
        // Swapping a null callback for a no-op lets the fetch invoke it without null checks.
        if (callback == null) {
            callback = (Permission[] p) => {};
        }
        // When not authenticated, the callback receives null and no request is made.
        if (IdentityProviderFacebook.Instance.AuthenticationState != IdentityProvider.State.Authenticated) {
            callback.Invoke(null);
            return;
        }

        if (!listeningForSignOut) {
            StartListeningForSignOut();
        }
        FetchPermissions(callback);
    }
    
    private static void FetchPermissions(Action<Permission[]> callback)
    {
        // Clearing the cache first means GetStatus reports Unknown while the request is pending
        // and after any failed fetch.
        Permissions = null;
        FB.API("/me/permissions", HttpMethod.GET, (IGraphResult result) => 
        {
            if (result == null) {
                UnityEngine.Debug.Log("Null result");
                callback.Invoke(null);
                return;
            }
            if (!string.IsNullOrEmpty(result.Error)) {
                UnityEngine.Debug.Log("Facebook returned an error fetching permissions: " + result.Error);
                callback.Invoke(null);
                return;
            }
            IDictionary<string, object> dict = result.ResultDictionary;
            if (dict == null) {
                UnityEngine.Debug.Log("No dictionary in result: " + result.RawResult);
                callback.Invoke(null);
                return;
            }
            List<object> data = dict.GetList("data");
            if (data == null) {
                UnityEngine.Debug.Log("No data in result: " + result.RawResult);
                callback.Invoke(null);
                return;
            }
            var parsedPermissions = new List<Permission>();
            Dictionary<string, Permission> finalPermissions = new Dictionary<string, Permission>();
            // Rows that are not dictionaries are skipped, and a missing name becomes an empty
            // string. For duplicate names the dictionary keeps the last row, while the array keeps
            // both.
            foreach(object o in data) {
                var row = o as IDictionary<string, object>;
                if (row == null) {
                    UnityEngine.Debug.Log("Object in result is not a dictionary");
                    continue;
                }
                Permission permission = new Permission();
                permission.Name = row.Get("permission", string.Empty);
                string statusString = row.Get("status", string.Empty);
                switch (statusString) {
                case "granted":
                    permission.Status = Status.Granted;
                    break;
                case "declined":
                    permission.Status = Status.Declined;
                    break;
                default:
                    permission.Status = Status.Other;
                    break;
                }
                parsedPermissions.Add(permission);
                finalPermissions[permission.Name] = permission;
            }
            Permissions = finalPermissions;
            Permission[] finalResult = parsedPermissions.ToArray();
            callback.Invoke(finalResult);
        });
    }
    
    static void StartListeningForSignOut()
    {
        listeningForSignOut = true;
        NotificationCenter.DefaultCenter.AddObserver(FacebookAuthenticationChanged, "IdentityProviderAuthenticationChangedNotification", IdentityProviderFacebook.Instance);
    }

    static void FacebookAuthenticationChanged(Notification note)
    {
        // Sign-out empties the cache in place rather than discarding it.
        if (IdentityProviderFacebook.Instance.AuthenticationState != IdentityProvider.State.Authenticated) {
            if (Permissions != null) {
                Permissions.Clear();
            }
        }
    }
}
