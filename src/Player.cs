/*
 * Describes one player: team, name, number and skin color are fixed at construction, while stick,
 * puck and Score can change. Changing the stick or puck posts a notification on the default
 * NotificationCenter, with the player as the sender.
 */
using UnityEngine;

using Rebar.Util;

public class Player
{
    public Player(Team team, string name, string number, int skinColor = 0, Stick stick = null, Puck puck = null)
    {
        Team = team;
        Name = name;
        Number = number;
        SkinColor = skinColor;

        // Null arguments fall back to the shared defaults, so both fields are set after
        // construction.
        if (stick == null) {
            stick = global::Stick.DefaultStick;
        }

        if (puck == null) {
            puck = global::Puck.DefaultPuck;
        }

        this.stick = stick;
        this.puck = puck;
    }

    public int Score;

    private Stick stick;
    public Stick Stick
    {
        get { return stick; }
        set {
            // Compares references, so assigning the same object posts nothing.
            if (value != stick) {
                stick = value;
                NotificationCenter.DefaultCenter.PostNotification(StickChangedNotification, this);
            }
        }
    }

    private Puck puck;
    public Puck Puck
    {
        get { return puck; }
        set {
            if (value != puck) {
                puck = value;
                NotificationCenter.DefaultCenter.PostNotification(PuckChangedNotification, this);
            }
        }
    }
    
    public readonly string Name;
    public readonly string Number;
    public readonly int SkinColor;
    public readonly Team Team;

    /// <summary>
    /// Notification names that listeners subscribe to; the changed Player is passed with them.
    /// </summary>
    public const string StickChangedNotification = "PlayerStickChanged";
    public const string PuckChangedNotification = "PlayerPuckChanged";
}
