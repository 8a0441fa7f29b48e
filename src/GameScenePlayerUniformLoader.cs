/*
 * Dresses a player model in one of two players' uniforms: the active player's, or the other
 * player's when Opponent is set. It checks once on start and again after every game reset, and
 * reloads only when the chosen index changes.
 */
using Rebar.Util;
using UnityEngine;

public class GameScenePlayerUniformLoader : PlayerUniformLoader
{
    public GameSceneController Controller;
    public GameSceneAdditions AdditionsController;
    public bool Opponent;

    private int currentUniform = -1;

    void Start()
    {
        // Falls back to the additions' controller, so either reference may be set in the scene.
        if (Controller == null)
        {
            Controller = AdditionsController.Controller;
        }

        NotificationCenter.DefaultCenter.AddObserver(CheckUniform, "GameEventReset", Controller.Events, false);
        CheckUniform(null);
    }

    void OnDestroy()
    {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    private void CheckUniform(Notification note = null)
    {
        int index = Controller.Game.ActivePlayerIndex;
        if (Opponent)
        {
            // XOR with 1 maps 0 to 1 and 1 to 0.
            index ^= 1;
        }

        // currentUniform starts at -1, so the first check always loads.
        if (index != currentUniform)
        {
            currentUniform = index;
            UniformTexture = Controller.UniformManager.UniformForPlayer(index);
            UniformResources = Controller.GetUniformResources(index);
            LoadUniform();
        }
    }
}
