/*
 * Edits one physics material entry, chosen by MaterialType, in the shared configuration's
 * Materials array. It covers friction values, bounciness and how Unity combines friction and
 * bounce between two colliders. Each callback re-indexes Materials[(int)type] when it fires.
 * Leaving the screen, by pop or hide, posts a PhysicMaterialModified notification so observers
 * learn the values may have changed.
 */
using UnityEngine;
using Rebar.Util;

public class DesignConsoleEditMaterialScreen : DesignConsoleScreen
{
    public DesignConsoleEditMaterialScreen(MaterialType type)
        : base(type.ToString()  + " Physics Material")
    {
        // The grid index becomes a PhysicMaterialCombine by a direct cast, so these names must
        // stay in the enum's numeric order.
        string[] combineNames = { "Average", "Multiply", "Minimum", "Maximum" };
        AddDynamicRangeSlider("Dynamic Friction", GameplayConfigurationConstants.Instance.Materials[(int)type].DynamicFriction,
            delegate(float v) { GameplayConfigurationConstants.Instance.Materials[(int)type].DynamicFriction = v; });
        AddDynamicRangeSlider("Static Friction", GameplayConfigurationConstants.Instance.Materials[(int)type].StaticFriction,
            delegate(float v) { GameplayConfigurationConstants.Instance.Materials[(int)type].StaticFriction = v; });
        AddSelectionGrid("Friction Combine", (int)GameplayConfigurationConstants.Instance.Materials[(int)type].FrictionCombine, combineNames, 
            delegate(int i) { GameplayConfigurationConstants.Instance.Materials[(int)type].FrictionCombine = GetCombine(i); });
        AddSlider("Bounciness", 0.0f, 1.0f, GameplayConfigurationConstants.Instance.Materials[(int)type].Bounciness,
            delegate(float v) { GameplayConfigurationConstants.Instance.Materials[(int)type].Bounciness = v; });
        AddSelectionGrid("Bounce Combine", (int)GameplayConfigurationConstants.Instance.Materials[(int)type].BounceCombine, combineNames,
            delegate(int i) { GameplayConfigurationConstants.Instance.Materials[(int)type].BounceCombine = GetCombine(i); });
        AddText("When combining materials with mismatched combines, the <b>value</b> furthest to the right (in either material) wins");
    }

    private PhysicMaterialCombine GetCombine(int combine)
    {
        return (PhysicMaterialCombine)combine;
    }

    /// <summary>
    /// OnPop and OnHide post the same notification with no sender, so either way of leaving the
    /// screen reaches the same observers.
    /// </summary>
    public override void OnPop()
    {
        NotificationCenter.DefaultCenter.PostNotification("PhysicMaterialModified", null);
    }

    public override void OnHide()
    {
        NotificationCenter.DefaultCenter.PostNotification("PhysicMaterialModified", null);
    }
}
