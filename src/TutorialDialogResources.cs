using UnityEngine;

/// <summary>
/// Component of a tutorial dialog prefab (one per target, stick or defender tutorial); the season
/// game passes the loaded instance to "SeasonGameTutorialDialog", which shows what it holds.
/// </summary>
public class TutorialDialogResources : MonoBehaviour
{
}
