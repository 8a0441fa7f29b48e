/*
 * Base for components that display a content screen and can optionally hide it.
 */
using UnityEngine;

public abstract class TournamentContentScreenDisplayer : MonoBehaviour
{
    public abstract void DisplayContent(TournamentContentScreen screen);

    public virtual void HideContent()
    {
    }
}
