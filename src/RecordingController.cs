/*
 * Component that always reports Everyplay as unsupported and holds a game scene controller
 * reference.
 */
using Rebar;
using Rebar.Util;
using UnityEngine;

public class RecordingController : MonoBehaviour {
    public static bool EveryplaySupported { get { return false; } }
    public GameSceneController GameController;
}
