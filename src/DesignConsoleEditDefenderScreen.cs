/*
 * Builds a design-console screen whose controls write directly into the shared
 * GameplayConfigurationConstants instance. It covers ragdoll time, the per-axis minimum and
 * maximum of the defender impact force, and whether trampling uses the defender's physics. Every
 * control is created once in the constructor with a callback that stores the new value as the user
 * changes it.
 */
using UnityEngine;

public class DesignConsoleEditDefenderScreen : DesignConsoleScreen
{

    public DesignConsoleEditDefenderScreen()
        : base("Defender")
    {
        GameplayConfigurationConstants GameConstants = GameplayConfigurationConstants.Instance;
        AddSlider("Ragdoll Time", 0, 60, GameConstants.RagdollTime,
                  delegate(float t) { GameConstants.RagdollTime = t; });

        AddText("Defender probabilities are now set in belvaren");

        AddText("Defender Impact Force (x = back, y = up, z = side)");
        AddSlider("Min X", 0, 80, GameConstants.MinDefenderImpactForce.x,
            delegate(float x)
            {
                // The stored vector is replaced as a whole. The callback reads the current value,
                // swaps in only its own axis and writes a new SerializableVector3 back, so the
                // other two axes, possibly set by sibling sliders, are kept. For example, with Min
                // at (10, 5, 2), moving Min X to 30 stores (30, 5, 2).
                SerializableVector3 oldValues = GameConstants.MinDefenderImpactForce;
                GameConstants.MinDefenderImpactForce = new SerializableVector3(x, oldValues.y, oldValues.z);
            }
        );
        AddSlider("Max X", 0, 80, GameConstants.MaxDefenderImpactForce.x,
            delegate(float x)
            {
                SerializableVector3 oldValues = GameConstants.MaxDefenderImpactForce;
                GameConstants.MaxDefenderImpactForce = new SerializableVector3(x, oldValues.y, oldValues.z);
            }
        );
        // Same read-modify-write pattern as the x sliders, changing only the y component and
        // keeping x and z from the stored vector.
        AddSlider("Min Y", 0, 80, GameConstants.MinDefenderImpactForce.y,
            delegate(float y)
            {
                SerializableVector3 oldValues = GameConstants.MinDefenderImpactForce;
                GameConstants.MinDefenderImpactForce = new SerializableVector3(oldValues.x, y, oldValues.z);
            }
        );
        AddSlider("Max Y", 0, 80, GameConstants.MaxDefenderImpactForce.y,
            delegate(float y)
            {
                SerializableVector3 oldValues = GameConstants.MaxDefenderImpactForce;
                GameConstants.MaxDefenderImpactForce = new SerializableVector3(oldValues.x, y, oldValues.z);
            }
        );
        AddSlider("Min Z", 0, 80, GameConstants.MinDefenderImpactForce.z,
            delegate(float z)
            {
                    SerializableVector3 oldValues = GameConstants.MinDefenderImpactForce;
                    GameConstants.MinDefenderImpactForce = new SerializableVector3(oldValues.x, oldValues.y, z);
            }
        );
        AddSlider("Max Z", 0, 80, GameConstants.MaxDefenderImpactForce.z,
            delegate(float z)
            {
                    SerializableVector3 oldValues = GameConstants.MaxDefenderImpactForce;
                    GameConstants.MaxDefenderImpactForce = new SerializableVector3(oldValues.x, oldValues.y, z);
            }
        );

        AddToggle("Trample with Defender's Physics", GameConstants.UseDefenderPhysics,
                  delegate(bool b) { GameConstants.UseDefenderPhysics = b; });
    }
}
