/*
 * Draws an immediate-mode editor for the shared ShotLocations array on every OnGUI call, writing
 * each slider result straight back into the array. Defender slider edits raise a
 * DefenderLocationModified notification only for the location the current TargetSmashGame is
 * using. The Move Here, Delete and Add New buttons keep that game's LocationIndex pointing at a
 * matching entry as the array is replaced.
 */
using System;
using UnityEngine;

public class DesignConsoleEditShotLocationsScreen : DesignConsoleScreen
{
    public DesignConsoleEditShotLocationsScreen()
        : base("Edit Shot Locations")
    {
    }

    public override void OnGUI(DesignConsoleDisplayer displayer)
    {
        base.OnGUI(displayer);

        var locations  = GameplayConfigurationConstants.Instance.ShotLocations;
        var controller = this.GameSceneController;
        var game       = controller != null ? controller.Game : null;
        var smashGame = game as TargetSmashGame;

        for (var l = 0; l < locations.Length; l++)
        {
            DesignConsoleTextControl.DisplayOnce(string.Format("Location {0}", l + 1));
            locations[l].Location.x = DesignConsoleSliderControl.DisplayOnce("Player X", -12.0f, 12.0f, locations[l].Location.x);
            locations[l].Location.y = DesignConsoleSliderControl.DisplayOnce("Player Y", -25.0f, 25.0f, locations[l].Location.y);
            bool modified = false;
            modified |= DesignConsoleSliderControl.DisplayOnce("Defender A X", -12.0f, 12.0f, ref locations[l].DefenderA.x);
            modified |= DesignConsoleSliderControl.DisplayOnce("Defender A Y", -27.0f, 0.0f, ref locations[l].DefenderA.y);
            modified |= DesignConsoleSliderControl.DisplayOnce("Defender B X", -12.0f, 12.0f, ref locations[l].DefenderB.x);
            modified |= DesignConsoleSliderControl.DisplayOnce("Defender B Y", -27.0f, 0.0f, ref locations[l].DefenderB.y);
            // Defender edits count only when a TargetSmashGame is running and its current location
            // is this one; player position edits never raise the notification.
            modified &= (smashGame != null) && (smashGame.LocationIndex == l);
            if (modified)
            {
                Rebar.Util.NotificationCenter.DefaultCenter.PostNotification("DefenderLocationModified", this);
            }
            locations[l].Style = (ShotLocationType)DesignConsoleSelectionGridControl.DisplayOnce(
                null, (int)locations[l].Style, Enum.GetNames(typeof(ShotLocationType)));

            GUILayout.BeginHorizontal();

            if ((smashGame != null) && (DesignConsoleButtonControl.DisplayOnce("Move Here")))
                smashGame.LocationIndex = l;
            // Requiring more than one entry keeps at least one location. Deleting index 1 from
            // four copies entry 0, then entries 2 and 3 into slots 1 and 2; a LocationIndex of 2
            // becomes 1, while an index of 0 never goes below 0.
            if ((locations.Length > 1) && (DesignConsoleButtonControl.DisplayOnce("Delete")))
            {
                var newLocations = GameplayConfigurationConstants.Instance.ShotLocations = new ShotLocation[locations.Length - 1];
                Array.Copy(locations, newLocations, l);
                Array.Copy(locations, l+1, newLocations, l, newLocations.Length - l);
                if ((smashGame != null) && (smashGame.LocationIndex >= l) && (smashGame.LocationIndex > 0))
                    smashGame.LocationIndex--;
            }
            if (DesignConsoleButtonControl.DisplayOnce("Add New"))
            {
                // Inserts an empty slot before entry l. With three entries and l = 1, old 0 stays
                // at 0, old 1 and 2 move to 2 and 3, and slot 1 holds the element type's default;
                // the game then moves to that new slot.
                var newLocations = GameplayConfigurationConstants.Instance.ShotLocations = new ShotLocation[locations.Length + 1];
                Array.Copy(locations, newLocations, l);
                Array.Copy(locations, l, newLocations, l + 1, locations.Length - l);
                if (smashGame != null)
                    smashGame.LocationIndex = l;
            }

            GUILayout.EndHorizontal();

            DesignConsoleTextControl.DisplayOnce("———");
        }
    }
}
