/*
 * Lists the signed-in user's Facebook permissions and lets each granted one, or all of them, be
 * revoked through the Graph API. FetchPermissions clears Permissions and requests /me/permissions;
 * its callback either sets Error or fills Permissions, which OnGUI reads on later frames. A delete
 * click marks its state, through ActionInProgress for one permission or deletingAllPermissions for
 * all, so the button is replaced by a progress line. A successful delete clears Error and fetches
 * the list again, building fresh Permission objects with no action in progress.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Rebar.Util;

///
/// Screen to show user's
/// Facebook permissions
///
public class DesignConsoleFacebookPermissionsScreen : DesignConsoleScreen
{
    /// <summary>
    /// Last failure message, shown in red by OnGUI; a successful delete clears it.
    /// </summary>
    private string Error;
    /// <summary>
    /// Null while a fetch is outstanding or after a failed one; OnGUI then shows Loading... only if
    /// Error is empty.
    /// </summary>
    private Permission[] Permissions;

    class Permission
    {
        public string Name;
        public string Status;
        /// <summary>
        /// Non-empty while a delete request for this permission is pending; OnGUI then shows this
        /// text instead of the delete button.
        /// </summary>
        public string ActionInProgress;
    }

    public DesignConsoleFacebookPermissionsScreen()
        : base("Facebook Permissions")
    {
        FetchPermissions();
    }

    void FetchPermissions()
    {
        // Clearing first makes OnGUI show the loading state until the callback fills the array
        // again.
        Permissions = null;
        FB.API("/me/permissions", HttpMethod.GET, delegate(IGraphResult result)
        {
            if (result == null)
            {
                Error = "Null result";
                return;
            }

            if (!String.IsNullOrEmpty(result.Error))
            {
                Error = result.Error;
                return;
            }

            IDictionary<string, object> properties = result.ResultDictionary;
            if (properties == null)
            {
                Error = "No dictionary in result: " + result.RawResult;
                return;
            }

            List<object> dataList = properties.GetList("data");
            if (dataList == null)
            {
                Error = "No data in result: " + result.RawResult;
                return;
            }

            List<Permission> permissionsBuilder = new List<Permission>();
            foreach (object element in dataList)
            {
                IDictionary<string, object> elementDictionary = element as IDictionary<string, object>;
                if (elementDictionary == null)
                {
                    // A bad element records an error but is skipped, so the remaining permissions
                    // are still listed.
                    Error = "Object in result is not a dictionary";
                    continue;
                }

                Permission permission = new Permission();
                // Missing keys fall back to red marker text, so the entry still appears with the
                // gap visible.
                permission.Name = elementDictionary.Get("permission", "<color=\"red\">Key \"permission\" missing.</color>");
                permission.Status = elementDictionary.Get("status", "<color=\"red\">Key \"status\" missing.</color>");
                permissionsBuilder.Add(permission);
            }

            Permissions = permissionsBuilder.ToArray();
        }
        );
    }

    public override void OnGUI(DesignConsoleDisplayer displayer)
    {
        if (!String.IsNullOrEmpty(Error))
        {
            DesignConsoleTextControl.DisplayOnce("<color=\"red\">" + Error + "</color>");
        }

        if (Permissions != null)
        {
            foreach (Permission permission in Permissions)
            {
                DesignConsoleTextControl.DisplayOnce("Permission:", permission.Name);
                DesignConsoleTextControl.DisplayOnce("Status:", permission.Status);
                if (String.IsNullOrEmpty(permission.ActionInProgress))
                {
                    // Only permissions whose status is exactly granted get a delete button.
                    if (permission.Status == "granted")
                    {
                        if (DesignConsoleButtonControl.DisplayOnce("Delete \"" + permission.Name + "\""))
                        {
                            permission.ActionInProgress = "Deleting...";
                            FB.API("/me/permissions/"+ permission.Name, HttpMethod.DELETE, delegate(IGraphResult result)
                            {
                                if (result == null)
                                {
                                    Error = "Null result";
                                    return;
                                }

                                if (result.Error != null)
                                {
                                    Error = result.Error;
                                    return;
                                }

                                Error = null;
                                // Refetching replaces every Permission object, which also drops
                                // this entry's Deleting... text.
                                FetchPermissions();
                            }
                            );
                        }
                    }
                }
                else
                {
                    DesignConsoleTextControl.DisplayOnce(permission.ActionInProgress);
                }
                // An empty line separates one permission from the next.
                DesignConsoleTextControl.DisplayOnce(String.Empty);
            }

            if (!deletingAllPermissions)
            {
                if (DesignConsoleButtonControl.DisplayOnce("Delete ALL permissions"))
                {
                    deletingAllPermissions = true;
                    FB.API("/me/permissions", HttpMethod.DELETE, delegate(IGraphResult result)
                    {
                        if (result == null)
                        {
                            Error = "Null result";
                            return;
                        }

                        if (result.Error != null)
                        {
                            Error = result.Error;
                            return;
                        }

                        Error = null;
                        deletingAllPermissions = false;
                        FetchPermissions();
                    }
                    );
                }
            }
            else
            {
                DesignConsoleTextControl.DisplayOnce("Deleting ALL permissions...");
            }
        }
        else if (String.IsNullOrEmpty(Error))
        {
            DesignConsoleTextControl.DisplayOnce("Loading...");
        }
    }
    /// <summary>
    /// Set when Delete ALL is clicked and cleared by a successful response; while set, OnGUI shows
    /// a progress line in place of the button.
    /// </summary>
    private bool deletingAllPermissions;
}
