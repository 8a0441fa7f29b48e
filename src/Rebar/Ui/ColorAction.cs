/*
 * Drives a component's color through a Bezier curve, with red, green, blue and, when present,
 * alpha as channels. The constructor picks getter and setter delegates by the component's concrete
 * type, and each evaluated frame is written back through the setter. Actions built from only an
 * end color hold placeholder start values, which are replaced by the component's live color just
 * before the first update.
 */
using System;
using UnityEngine;

namespace Rebar.Ui
{
    public class ColorAction : BezierAction
    {
        private delegate void SetColor(Color color);
        private delegate Color GetColor();

        /// <summary>
        /// When true, the first control point of each channel is taken from the current color at
        /// the first update.
        /// </summary>
        private bool resetFirstPoint;
        private SetColor setColor;
        private GetColor getColor;

        public ColorAction(Component theColorable, float duration, Color startColor, Color endColor)
            : this(theColorable, duration, new float[][] { new float[] { startColor.r, endColor.r }, new float[] { startColor.g, endColor.g }, new float[] { startColor.b, endColor.b }, new float[] { startColor.a, endColor.a } }, false)
        {

        }

        /// <summary>
        /// The zeros are placeholders that PrepareForFirstUpdate overwrites.
        /// </summary>
        public ColorAction(Component theColorable, float duration, Color endColor)
            : this(theColorable, duration, new float[][] { new float[] { 0, endColor.r }, new float[] { 0, endColor.g }, new float[] { 0, endColor.b }, new float[] { 0, endColor.a } }, true)
        {

        }

        /// <summary>
        /// A zero duration and one point per channel set the color to endColor immediately.
        /// </summary>
        public ColorAction(Component theColorable, Color endColor)
            : this(theColorable, 0, new float[][] { new float[] { endColor.r }, new float[] { endColor.g }, new float[] { endColor.b }, new float[] { endColor.a } }, false)
        {

        }

        public ColorAction(Component theColorable, float duration, float[][] controlPoints, bool shouldResetFirstPoint)
            : base(duration, controlPoints)
        {
            // With three channels, alpha is left as whatever the component currently has.
            if (controlPoints.Length < 3 || controlPoints.Length > 4)
            {
                throw new ArgumentException("Color Actions must have either 3 or 4 control point arrays.");
            }
            resetFirstPoint = shouldResetFirstPoint;
            SetupColorMethods(theColorable);
        }

        private void SetupColorMethods(Component theColorable)
        {
            // The casts are tried in the order SpriteRenderer, MeshRenderer, NinePoint, TextBox,
            // and the first match supplies both delegates.
            var spriteRenderer = theColorable as SpriteRenderer;
            if (spriteRenderer != null)
            {
                setColor = c => spriteRenderer.color = c;
                getColor = () => spriteRenderer.color;
            }
            else
            {
                var meshRenderer = theColorable as MeshRenderer;
                if (meshRenderer != null)
                {
                    // This goes through the renderer's material rather than the renderer itself.
                    setColor = c => meshRenderer.material.color = c;
                    getColor = () => meshRenderer.material.color;
                }
                else
                {
                    var ninePoint = theColorable as NinePoint;
                    if (ninePoint != null)
                    {
                        setColor = c => ninePoint.Color = c;
                        getColor = () => ninePoint.Color;
                    }
                    else
                    {
                        var textBox = theColorable as TextBox;
                        if (textBox != null)
                        {
                            setColor = c => textBox.Color = c;
                            getColor = () => textBox.Color;
                        }
                    }
                }
            }
        }

        protected override void PrepareForFirstUpdate()
        {
            if (resetFirstPoint)
            {
                var color = getColor();
                // Writes into the caller's arrays in place. After a Rewind this runs again, so the
                // start follows the color at that time.
                ControlPoints[0][0] = color.r;
                ControlPoints[1][0] = color.g;
                ControlPoints[2][0] = color.b;
                if (ControlPoints.Length > 3)
                {
                    ControlPoints[3][0] = color.a;
                }
            }
        }

        protected override void Update(float[] values)
        {
            // Without a fourth channel, the current alpha is read back so only RGB changes.
            var a = values.Length > 3 ? values[3] : getColor().a;
            setColor(new Color(values[0], values[1], values[2], a));
        }
    }
}
