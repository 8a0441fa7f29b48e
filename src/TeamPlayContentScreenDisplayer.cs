using UnityEngine;



/// <summary>
/// A script that is able to display a certain type of Team Play content.
/// </summary>
public abstract class TeamPlayContentScreenDisplayer : MonoBehaviour
{
    /// <summary>
    /// Displays the necessary content based on the context info in the content screen.
    /// </summary>
    /// <param name="screen">The requested screen.</param>
    public abstract void DisplayContent(TeamPlayContentScreen screen);


    /// <summary>
    /// Hides the content of this screen displayer.
    /// </summary>
    public virtual void HideContent() { }
}
