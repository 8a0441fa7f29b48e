using System.Collections.Generic;
using UnityEngine;
using Rebar.Ui;

/// <summary>
/// Shows a trophy the player was awarded at the end of a game.
/// </summary>
public class TrophyScreen : GameSceneDialogScreen
{
	public const string PrefabName = "TrophyScreen";

	public SpriteRenderer TrophyIcon;
	public TextBox TrophyName;

	public override string DialogID { get { return PrefabName; } }

	/// <summary>
	/// A queue message for one "GameEventTrophyAwarded" user info, whose single value is the trophy.
	/// Each trophy gets its own message ID, so several can wait in the queue at once.
	/// </summary>
	public static IQueueableMessage MessageForTrophy(IDictionary<string, object> trophyInfo, GameSceneController controller)
	{
		Trophy trophy = null;
		foreach (var value in trophyInfo.Values)
		{
			if (value is Trophy) trophy = (Trophy)value;
		}
		return new ScenePrefabMessage(PrefabName, PrefabName + (trophy != null ? trophy.ID.ToString() : string.Empty), delegate(GameObject go) {
			var screen = go.GetComponent<TrophyScreen>();
			screen.SetController(controller);
			screen.UserInfo = trophyInfo;
			screen.Trophy = trophy;
		});
	}

	public Trophy Trophy { get; private set; }

	protected override void SetupDialog()
	{
		base.SetupDialog();
		if (Trophy == null) return;
		Trophy.LoadIcon();
		if (TrophyIcon) TrophyIcon.sprite = Trophy.Icon;
		if (TrophyName) TrophyName.Text = Trophy.Name;
	}
}
