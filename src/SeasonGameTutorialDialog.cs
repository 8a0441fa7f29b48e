using UnityEngine;

/// <summary>
/// The season game's tutorial screen between periods: it shows the tutorial dialog resources that the
/// season game loaded for it (its user info's "TutorialDialogResources"), which go with it when it closes.
/// </summary>
public class SeasonGameTutorialDialog : GameSceneDialogScreen
{
	public Transform ContentRoot;

	public override string DialogID { get { return "SeasonGameTutorialDialog"; } }

	protected override void SetupDialog()
	{
		base.SetupDialog();
		object resources;
		if (UserInfo != null && UserInfo.TryGetValue("TutorialDialogResources", out resources) && (TutorialDialogResources)resources) {
			((TutorialDialogResources)resources).transform.SetParent(ContentRoot, false);
		}
	}
}
