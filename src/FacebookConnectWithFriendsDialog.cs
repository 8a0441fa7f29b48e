/*
 * Dialog that shows its cloud-saving note only while Facebook is not authenticated, set before the
 * base Start runs.
 */
using Rebar;
using UnityEngine;
using UnityEngine.UI;

public class FacebookConnectWithFriendsDialog : DialogNew {

    public Text ThisAlsoEnablesCloudSaving;

    protected override void Start() {
        ThisAlsoEnablesCloudSaving.gameObject.SetActive(!Rebar.Saving.IdentityProviderFacebook.Instance.Authenticated);

        base.Start();
    }
}
