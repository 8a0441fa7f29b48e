/*
 * Builds a physics tuning screen with a fixed-timestep slider from 0.005 to 0.1, and one button
 * for each MaterialType value that opens an edit screen for that material.
 */
using System;
using UnityEngine;

public class DesignConsolePhysicsScreen : DesignConsoleScreen
{
    public DesignConsolePhysicsScreen()
        : base("Physics")
    {
        AddSlider("Fixed Timestep", 0.005f, 0.1f, Time.fixedDeltaTime, delegate(float f) { Time.fixedDeltaTime = f; });
        // Each button carries its enum value as click context, which EditMaterial casts back to
        // pick the material.
        foreach (MaterialType materialType in Enum.GetValues(typeof(MaterialType)))
        {
            AddButton(materialType.ToString(), EditMaterial, materialType);
        }
    }

    private void EditMaterial(DesignConsoleButtonControl.ButtonClickParameters parameters)
    {
        MaterialType materialType = (MaterialType)parameters.Context;
        parameters.Displayer.PushScreen(new DesignConsoleEditMaterialScreen(materialType));
    }
}
