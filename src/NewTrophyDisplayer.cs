/*
 * Fills a trophy card with an icon, a name and a count badge that only appears when the count is
 * above one. There are two ways in. SetTeamPlayTrophy takes its count from the caller. The Trophy
 * setter reads the count from the save game inventory and listens for "ItemIconLoaded" on that
 * trophy, so TrophyIconLoaded can swap in the icon once it has loaded.
 */
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

public class NewTrophyDisplayer : MonoBehaviour
{
    public SceneController Controller;
    public Image TrophyImage;
    public Text TrophyName;
    public GameObject MultipleCard;
    public Text TrophyCount;
    private Trophy trophy;

    private void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    public void SetTeamPlayTrophy(TeamPlayTrophy teamPlayTrophy, int count)
    {
        // Clears any inventory trophy so the Trophy getter no longer returns one that was shown
        // earlier.
        this.trophy = null;
        this.TrophyImage.sprite = teamPlayTrophy.GetIconForCount(count);
        this.TrophyName.text = teamPlayTrophy.Name;
        // For a count of 1 or less the badge is hidden, and TrophyCount keeps whatever text it
        // had.
        this.MultipleCard.SetActive(count > 1);
        if (count > 1)
        {
            this.TrophyCount.text = count.ToString();
        }
    }

    private void TrophyIconLoaded(Notification note)
    {
        this.TrophyImage.sprite = this.trophy.Icon;
    }

    public Trophy Trophy
    {
        get
        {
            return this.trophy;
        }
        set
        {
            this.trophy = value;
            // Shows the icon that is available right now; TrophyIconLoaded assigns it again when
            // the load notification arrives.
            this.TrophyImage.sprite = this.trophy.Icon;
            // The observer is added before LoadIcon is called, so a notification posted during
            // that call is still received.
            NotificationCenter.DefaultCenter.AddObserver(new NotificationCenter.NotificationHandler(this.TrophyIconLoaded), "ItemIconLoaded", this.trophy, false);
            this.trophy.LoadIcon();
            this.TrophyName.text = this.trophy.Name;
            // The inventory is indexed by trophy ID to get how many of this trophy the player
            // holds.
            int count = this.Controller.SaveGame.Inventory[this.trophy.ID];
            this.MultipleCard.SetActive(count > 1);
            if (count > 1)
            {
                this.TrophyCount.text = count.ToString();
            }
        }
    }
}
