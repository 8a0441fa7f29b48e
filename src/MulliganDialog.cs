using UnityEngine;

/// <summary>
/// Offers a do-over of the game that ended the season. Its text is a format that gets the current
/// series record (wins, losses); the queue's callback reports the answer to the game.
/// </summary>
public class MulliganDialog : DialogOld
{
	public SaveGame SaveGame { get; private set; }
	public MessageQueue DialogQueue { get; private set; }

	public void Initialize(SaveGame saveGame, MessageQueue queue)
	{
		SaveGame = saveGame;
		DialogQueue = queue;
		SeriesData series = saveGame.GameData.Season.CurrentSeries;
		Message = string.Format(Message, series.Wins, series.Losses);
	}
}
