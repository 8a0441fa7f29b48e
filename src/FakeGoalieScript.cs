using UnityEngine;

/// <summary>
/// A dummy goalie that we use when a game has no goalie. This exists so we only have to do null checks against
/// whether a game has a goalie in a few places.
/// </summary>
public class FakeGoalieScript : MonoBehaviour
{
    private void FinishSave()
    {
    }
}
