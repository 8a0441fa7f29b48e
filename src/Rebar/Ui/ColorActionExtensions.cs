/*
 * Builds one combined action that recolors every NinePoint, SpriteRenderer and MeshRenderer on a
 * GameObject and its children, inactive ones included. Each component gets its own ColorAction,
 * joined to the result with the &= operator.
 */
using UnityEngine;

namespace Rebar.Ui
{
    public static class ColorActionExtensions
    {
        /// <summary>
        /// Each component fades from its own color at the first update toward the target. With no
        /// matching components, the result is an empty CompositeAction.
        /// </summary>
        public static IAction FadeColorTo(this GameObject obj, float duration, Color color)
        {
            CompositeAction result = new CompositeAction();
            foreach (var comp in obj.GetComponentsInChildren<NinePoint>(true))
            {
                result &= new ColorAction(comp, duration, color);
            }
            foreach (var comp in obj.GetComponentsInChildren<SpriteRenderer>(true))
            {
                result &= new ColorAction(comp, duration, color);
            }
            foreach (var comp in obj.GetComponentsInChildren<MeshRenderer>(true))
            {
                result &= new ColorAction(comp, duration, color);
            }
            return result;
        }

        /// <summary>
        /// Every component gets the same explicit start and end color.
        /// </summary>
        public static IAction FadeColor(this GameObject obj, float duration, Color startColor, Color endColor)
        {
            CompositeAction result = new CompositeAction();
            foreach (var comp in obj.GetComponentsInChildren<NinePoint>(true))
            {
                result &= new ColorAction(comp, duration, startColor, endColor);
            }
            foreach (var comp in obj.GetComponentsInChildren<SpriteRenderer>(true))
            {
                result &= new ColorAction(comp, duration, startColor, endColor);
            }
            foreach (var comp in obj.GetComponentsInChildren<MeshRenderer>(true))
            {
                result &= new ColorAction(comp, duration, startColor, endColor);
            }
            return result;
        }
    }
}
