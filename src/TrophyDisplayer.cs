/*
 * Shows one trophy's icon, its name and, for counts above one, a count badge. Setting Trophy shows
 * whatever icon is currently available, subscribes to that trophy's icon-loaded notification and
 * then requests the icon, so a later load swaps the sprite in. SetTeamPlayTrophy instead uses a
 * count-specific icon and needs no inventory lookup.
 */
using Rebar.Ui;
using Rebar.Util;
using UnityEngine;

public class TrophyDisplayer : MonoBehaviour 
{
	public SceneController Controller;
	public SpriteRenderer TrophyImage;
	public TextBox TrophyName;
	public GameObject MultipleCard;
	public TextBox TrophyCount;

	private Trophy trophy;

	public Trophy Trophy
	{
		get
		{
			return trophy;
		}
		set
		{
			trophy = value;
			TrophyImage.sprite = trophy.Icon;
            // The observer is registered before LoadIcon, so a notification raised during that
            // call is not missed.
            NotificationCenter.DefaultCenter.AddObserver(TrophyIconLoaded, "ItemIconLoaded", trophy);
			trophy.LoadIcon();
			TrophyName.Text = trophy.Name;
			var count = Controller.SaveGame.Inventory [ trophy.ID ];
			// The badge text is written only when the badge is shown.
			MultipleCard.SetActive (count > 1);
            if (count > 1) { 
			    TrophyCount.Text = count.ToString ();
            }
		}
	}

    //required to get the icon when it is loaded
    private void TrophyIconLoaded(Notification note)
    {
        TrophyImage.sprite = trophy.Icon;
    }

    /// <summary>
    /// Removes every observer this displayer registered.
    /// </summary>
    private void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    public void SetTeamPlayTrophy(TeamPlayTrophy teamPlayTrophy, int count)
	{
		trophy = null;
		TrophyImage.sprite = teamPlayTrophy.GetIconForCount(count);
		TrophyName.Text = teamPlayTrophy.Name;
		MultipleCard.SetActive ( count > 1 );
        if (count > 1) {
		    TrophyCount.Text = count.ToString ();
        }
	}
}
