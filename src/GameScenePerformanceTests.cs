/*
 * Exposes runtime toggles for the crowd, effects and net objects so their cost can be compared.
 * Each setter stores the flag and activates or deactivates the matching object.
 */
using UnityEngine;

public class GameScenePerformanceTests : MonoBehaviour
{
    public GameObject Crowd;
    public GameObject Effects;
    public GameObject Net;

    /// <summary>
    /// These flags start true, but the objects change only when a setter runs.
    /// </summary>
    private bool showCrowd = true;
    private bool showNet = true;

    public bool ShowCrowd
    {
        get
        {
            return showCrowd;
        }
        set
        {
            showCrowd = value;
            Crowd.SetActive(showCrowd);
        }
    }

    public bool ShowEffects
    {
        get
        {
            // The effects state lives on AutomaticQualityAdjuster, not in a local field.
            return AutomaticQualityAdjuster.EffectsEnabled;
        }
        set
        {
            AutomaticQualityAdjuster.EffectsEnabled = value;
            Effects.SetActive(value);
        }
    }

    public bool ShowNet
    {
        get
        {
            return showNet;
        }
        set
        {
            showNet = value;
            Net.SetActive(showNet);
        }
    }
}
