using UnityEngine;
using System;

/// <summary>
/// Extends the MaterialType enum, adding the ability to go from type to mat and mat to type
/// </summary>
public static class MaterialTypeMethods
{
    public static PhysicMaterial GetMaterial(this MaterialType type)
    {
        return GameSceneController.GetMaterial(type);
    }

    public static MaterialType GetMaterialType(this PhysicMaterial mat)
    {
        // Linear scan of all enum values on each call.
        foreach (MaterialType type in (MaterialType[])Enum.GetValues(typeof(MaterialType)))
        {
            if (type.GetMaterial() == mat)
            {
                return type;
            }
        }

        // Materials matching no type fall back to Puck.
        return MaterialType.Puck;
    }
}
