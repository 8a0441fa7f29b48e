using UnityEngine;
using Rebar.Ui;
using Rebar.Util;

/// A UI object that lets the local user pick a team.
///
/// Expects to be attached to a ScrollController prefab. To use it, instantiate the TeamSelector
/// prefab on the team picker dialog, set its team name label, add an IdleRested component to the
/// prefab, and then set the parent of that IdleRested object to the TeamPicker script on the
/// dialog. Force the scroll controller to be horizontal-locked and set the initial selection by
/// changing the "TargetPageX" value on the ScrollController component.
public class TeamSelector : MonoBehaviour {
    /// The name of the notification that is triggered when the team changes.
    public const string TeamChangedNotification = "TeamSelectorTeamChanged";

    /// The prototype item to use when building the object
    public GameObject Prototype;
    
    /// The label that names the team
    public TextBox TeamNameLabel;
    
    /// Perform initialization that is done during the lifecycle of a single dialog.
    void Start() {
        // TeamsLoaded also looks up this component, because it may be called before Start.
        controller = GetComponent<ScrollController>();
    }

    /// Gets the team based on the current page on the scroller
    public int SelectedTeam {
        get {
            // Page index X maps directly into the Team.Teams array, so the page order must match
            // that array's order.
            return Team.Teams[controller.CurrentPageIndexX].Identifier;
        }
        set {
            controller.TargetPageX = Team.GetIndexOfTeam(value);
        }
    }

    /// Animates to the specified team
    public void SelectTeam(int teamID, bool animated) {
        controller.SetTargetPageX(Team.GetIndexOfTeam(teamID), animated);
    }

    /// This detects that the teams have been downloaded for the game.
    public void TeamsLoaded(TeamLogos logos) {
        // This may run before Start, so the component is fetched here too.
        controller = GetComponent<ScrollController>(); // Force possible load
        // Each call adds another handler, so calling this twice fires the page change handler
        // twice.
        controller.CurrentPageChange += HandleCurrentPageChange;
        Team[] teams = Team.Teams;
        controller.PageCountX = teams.Length;
        for (int i = 0; i < teams.Length; i++) {
            GameObject teamObject;
            if (i != 0) {
                // First team uses the prefab as-is
                teamObject = Object.Instantiate(Prototype);
                Vector3 position = teamObject.transform.localPosition;
                Vector3 scale = teamObject.transform.localScale;
                Quaternion rotation = teamObject.transform.localRotation;
                // Each copy is placed one page width further right, so page i lines up with team
                // i.
                position.x = controller.PageWidth * i;
                // Extremely important, and often forgotten, to set the parent using berfore
                // setting the size. Unity otherwise has a tendency to do terrible things to any
                // child objects you might have added to the prototype.
                teamObject.transform.SetParent(Prototype.transform.parent);
                // Note that we applied the parent as local, so use local coords again.
                teamObject.transform.localPosition = position;
                teamObject.transform.localScale = scale;
                teamObject.transform.localRotation = rotation;
            } else {
                // Index 0 reuses the prototype itself, so the prototype must already sit at the
                // first page position.
                teamObject = Prototype;
            }

            // Now configure the team
            SpriteRenderer renderer = teamObject.GetComponent<Renderer>() as SpriteRenderer;
            // The logo is looked up by team identifier, not by array index.
            renderer.sprite = logos.UILogos[teams[i].Identifier];
        }

        // SelectedTeam gives an identifier but is used here as an index, so the two must match for
        // the label to be right.
        TeamNameLabel.Text = Team.Teams[SelectedTeam].Name;
    }

    void HandleCurrentPageChange(object sender, CurrentPageChangeEventArgs e) {
        // As in TeamsLoaded, the identifier is used as an array index here.
        TeamNameLabel.Text = Team.Teams[SelectedTeam].Name;
        
        // Post a blocking notification, so if an observer wants to modify the views it has
        // pointers to, it can, and get away with it...
        NotificationCenter.DefaultCenter.PostNotification(TeamChangedNotification, this);
    }

    private ScrollController controller;
}
