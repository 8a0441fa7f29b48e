using System;

using UnityEngine;
using UnityEngine.UI;

using Rebar.Util;

namespace Rebar.Ui
{
    /** FadeActions are BezierActions that have a kCP dimensionality and modify the color of the passed object. */
    public class FadeAction : BezierAction
    {
        private delegate float GetOpacity();
        private delegate void SetOpacity(float opacity);
        private bool resetFirstPoint;
        private SetOpacity setOpacity;
        private GetOpacity getOpacity;

        /** Setting up a fade action with a beginningOpacity obviously means the action starts on that opacity, whereas
            with a single opacity, the action will keep the current opacity, and go towards that opacity. In other words if you
            the control points are two items and the first item is 10, the object will jump immediately to 10 opacity.
            However, if you only pass one number, the object's current opacity is preserved as the beginning then fades to
            the passed opacity.
        */
        public FadeAction(Component theFadable, float duration, float startOpacity, float endOpacity):
            base(duration, new float[][]{new float[]{startOpacity, endOpacity}})
        {
            // Components of any other type leave both delegates null.
            SetupOpacityMethods(theFadable);
            resetFirstPoint = false;
        }

        public FadeAction(Component theFadable, float duration, float endOpacity):
            base(duration, new float[][]{new float[]{0, endOpacity}})
        {
            SetupOpacityMethods(theFadable);
            // The start value 0 here is only a placeholder. PrepareForFirstUpdate replaces it with
            // the component's opacity at that time.
            resetFirstPoint = true;
        }

        /** Setting the end opacity over 0 seconds will cause an IMMEDIATE change in opacity to the passed value. */
        public FadeAction(Component theFadable, float opacity):
            base(0, new float[][]{new float[]{opacity}})
        {
            SetupOpacityMethods(theFadable);
            resetFirstPoint = false;
        }

        public FadeAction(Component theFadable, float duration, float[] controlPoints, bool shouldResetFirstPoint):
            base(duration, new float[][]{controlPoints})
        {
            // Only the first and last control points are checked. Points in between may go below
            // 0.
            if(controlPoints[0] < 0 || controlPoints[controlPoints.Length - 1] < 0) throw new ArgumentException("Fade Actions must always start and end at an opacity above 0.");
            SetupOpacityMethods(theFadable);
            resetFirstPoint = shouldResetFirstPoint;
        }

        protected override void PrepareForFirstUpdate()
        {
            if(resetFirstPoint)
            {
                // The start is taken when the action first updates, not when it is built. A fade
                // queued after other actions therefore starts from the opacity those actions left.
                ControlPoints[0][0] = getOpacity();
            }
        }

        protected override void Update(float[] values)
        {
            setOpacity(values[0]);
        }

        private void SetupOpacityMethods(Component theFadable)
        {
            if(theFadable is SpriteRenderer)
            {
                var renderer = (SpriteRenderer)theFadable;
                setOpacity = (float opacity) => {
                    var temp = renderer.color;
                    temp.a = opacity;
                    renderer.color = temp;
                };
                getOpacity = () => {
                    return renderer.color.a;
                };
            }
            else if(theFadable is MeshRenderer)
            {
                var renderer = (MeshRenderer)theFadable;
                setOpacity = (float opacity) => {
                    // Reading renderer.material gives this renderer its own material instance, so
                    // the fade does not change other renderers that share the material.
                    Color temp = renderer.material.color;
                    temp.a = opacity;
                    renderer.material.color = temp;
                };
                getOpacity = () => {
                    return renderer.material.color.a;
                };
            }
            else if(theFadable is NinePoint)
            {
                var np = (NinePoint)theFadable;
                setOpacity = (float opacity) => {
                    var temp = np.Color;
                    temp.a = opacity;
                    np.Color = temp;
                };
                getOpacity = () => {
                    return np.Color.a;
                };
            }
            else if(theFadable is Image)
            {
                var image = (Image)theFadable;
                setOpacity = (float opacity) => {
                    var temp = image.color;
                    temp.a = opacity;
                    image.color = temp;
                };
                getOpacity = () => {
                    return image.color.a;
                };
            }
            else if(theFadable is CanvasGroup)
            {
                var canvasGroup = (CanvasGroup)theFadable;
                setOpacity = (float opacity) => {
                    canvasGroup.alpha = opacity;
                };
                getOpacity = () => {
                    return canvasGroup.alpha;
                };
            }
        }
    }

    /** A few extensions for the Fade actions that should combine sensible work for things with multiple renderers such as builders. */
    public static class FadeActionExtensions
    {
        public static IAction FadeTo(this GameObject obj, float duration, float opacity)
        {
            // An object with no matching children gives an empty composite with Duration 0.
            var action = new CompositeAction();
            foreach(var nine in obj.GetComponentsInChildren<NinePoint>(true))
            {
                action = action & new FadeAction(nine, duration, opacity);
            }
            foreach(var sr in obj.GetComponentsInChildren<SpriteRenderer>(true))
            {
                action = action & new FadeAction(sr, duration, opacity);
            }
            foreach(var mr in obj.GetComponentsInChildren<MeshRenderer>(true))
            {
                action = action & new FadeAction(mr, duration, opacity);
            }
            foreach(var image in obj.GetComponentsInChildren<Image>(true))
            {
                action = action & new FadeAction(image, duration, opacity);
            }
            return action;
        }

        public static IAction Fade(this GameObject obj, float duration, float startOpacity, float endOpacity)
        {
            var action = new CompositeAction();
            foreach(var nine in obj.GetComponentsInChildren<NinePoint>(true))
            {
                action = action & new FadeAction(nine, duration, startOpacity, endOpacity);
            }
            foreach(var sr in obj.GetComponentsInChildren<SpriteRenderer>(true))
            {
                action = action & new FadeAction(sr, duration, startOpacity, endOpacity);
            }
            foreach(var mr in obj.GetComponentsInChildren<MeshRenderer>(true))
            {
                // Mesh renderers on objects that also have a NinePoint are skipped here, because
                // the NinePoint is already faded through its own color. FadeTo does not skip them,
                // so those objects are faded by both.
                if(!mr.GetComponent<NinePoint>())
                {
                    action = action & new FadeAction(mr, duration, startOpacity, endOpacity);
                }
            }
            foreach(var image in obj.GetComponentsInChildren<Image>(true))
            {
                action = action & new FadeAction(image, duration, startOpacity, endOpacity);
            }
            return action;
        }
    }
}
