using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One look of a screen, chosen by a value of T (a prize type, a screen type, a situation...).
/// Subclasses add the parts that look needs; Use shows the objects of this look and hides those
/// it replaces.
/// </summary>
[Serializable]
public class GenericAspect<T>
{
    public T WhenToDisplay;
    public GameObject[] ShowWhenUsed;
    public GameObject[] HideWhenUsed;

    public void Use()
    {
        SetActive(HideWhenUsed, false);
        SetActive(ShowWhenUsed, true);
    }

    private static void SetActive(GameObject[] objects, bool active)
    {
        if (objects == null) return;
        foreach (GameObject obj in objects)
        {
            if (obj != null) obj.SetActive(active);
        }
    }

    /// <summary>The first aspect for the given value, or null when none is.</summary>
    public static A FindAspect<A>(A[] aspects, T whenToDisplay) where A : GenericAspect<T>
    {
        if (aspects == null) return null;
        foreach (A aspect in aspects)
        {
            if (aspect != null && EqualityComparer<T>.Default.Equals(aspect.WhenToDisplay, whenToDisplay))
            {
                return aspect;
            }
        }
        return null;
    }
}
