using Rebar.Ui;

/// <summary>
/// A level-up screen after a season game, one for each level gained; it shows the level in its user info's
/// "CurrentLevel".
/// </summary>
public class SeasonGameLevelUpScreen : GameSceneDialogScreen
{
	public TextBox LevelLabel;

	public override string DialogID { get { return "SeasonGameLevelUpScreen"; } }

	protected override void SetupDialog()
	{
		base.SetupDialog();
		object level;
		if (UserInfo != null && UserInfo.TryGetValue("CurrentLevel", out level)) {
			LevelLabel.Text = level.ToString();
		}
	}
}
