/*
 * Shows the out-of-stamina dialog. Initialize reads the remaining daily video views from the save
 * game and lights that many indicators. WatchVideo plays an incentivized video that adds one
 * stamina when the video completes.
 */
using UnityEngine;

/*
 * NoStaminaDialog.cs 
 *
 * @Module AlertDialog
 * A quick modal dialog to inform user that stamina has run out
 */
public class NoStaminaDialog : DialogOld 
{
	private SaveGame saveGame;
	public SpriteRenderer[] videoLights;
	public Color disabledColor;
	private string AdPointName = "extraStaminaVideo";
	
	private int remainingVideos;
	public void Initialize(SaveGame SaveGame)
	{
		saveGame = SaveGame;
		
		remainingVideos = saveGame.GameData.Stamina.RemainingVideoViews();
		// Exactly three lights are set, so videoLights needs at least three entries. With 1 view
		// left, light 0 is white and lights 1 and 2 get disabledColor.
		for (int i = 0; i < 3; i++)
		{
			if (i < remainingVideos)
			{
				videoLights[i].color = Color.white;
			}
			else
			{
				videoLights[i].color = disabledColor;
			}
		}
		
	}
	
	public void WatchVideo()
	{
		if (remainingVideos == 0)
		{
			MessageQueue.SystemMessages.InsertMessage(0, new DialogMessage("You can watch up to three videos a day for extra stamina.", "No remaining views", "ok", null, null), null);
			return;
		}
		// Stamina is added and the view is recorded only on Completed. Results other than
		// ContentUnavailable do nothing.
		new IncentivizedVideoLoader(saveGame, AdPointName, delegate(Rebar.Sauron.IncentivizedAdResult result) 
		{
			if (result == Rebar.Sauron.IncentivizedAdResult.Completed)
			{
				saveGame.GameData.Stamina.Stamina += 1;
				saveGame.GameData.Stamina.ViewedVideo();
				Cancel(); // close the dialog
			}
			else if (result == Rebar.Sauron.IncentivizedAdResult.ContentUnavailable)
			{
				MessageQueue.SystemMessages.InsertMessage(0, new DialogMessage("No video available at the moment", "no video", "ok", null, null), null);			
			}
		}, null);
	}
}
