/*
 * Drags a slider handle along its parent's x axis and snaps it to the notches of its ValueSlider,
 * which must be assigned and have at least two notches. While a touch moves, the handle follows
 * the finger unless it is near enough to a notch to be held there or to jump to it. Releasing or
 * cancelling moves it to the nearest notch. PlaySound is a flag this class raises so the slider
 * plays its tick on an index change.
 */
using System;
using UnityEngine;

namespace Rebar.Ui
{
    public class SliderHandle : Control
    {
        public ValueSlider ValueSlider { get; set; }

        public bool PlaySound;

        private Vector2 touchedPosition;

        protected override bool TouchBegan(ConcreteTouch touch)
        {
            Down = true;
            touchedPosition = touch.GetPositionInObject(transform.parent.gameObject);
            
            return true;
        }

        protected override bool TouchMoved(ConcreteTouch touch)
        {
            if (!Down)
            {
                return false;
            }

            touchedPosition = touch.GetPositionInObject(transform.parent.gameObject);

            float[] notches = this.ValueSlider.Notches;

            // limit to range between first notch and last notch
            if (touchedPosition.x < notches[0])
            {
                touchedPosition.x = notches[0];
            }
            else if (touchedPosition.x > notches[notches.Length - 1])
            {
                touchedPosition.x = notches[notches.Length - 1];
            }

            // Keeps the handle's current height so dragging moves it only horizontally.
            touchedPosition.y = transform.localPosition.y;

            if (!movingSnap())
            {
                transform.localPosition = touchedPosition;
            }

            return true;
        }

        protected override bool TouchCanceled(ConcreteTouch touch)
        {
            Down = false;
            snap();
            return true;
        }

        protected override bool TouchEnded(ConcreteTouch touch)
        {
            Down = false;
            snap();
            return true;
        }

        private bool movingSnap()
        {
            float[] notches = this.ValueSlider.Notches;

            float fingerX = touchedPosition.x;

            // check distance between own notch and affinity range
            float delta = Math.Abs(notches[this.ValueSlider.SelectedItemIndex] - fingerX);
            // The snap range is a third of the gap between the first two notches. With notches 0,
            // 3 and 6 it is 1: a finger at 0.8 with notch 0 selected holds the handle there, and a
            // finger at 2.5 selects notch 1. A finger at 1.5 matches no notch and returns false,
            // so the handle follows the finger.
            float distanceFromNotch = (notches[1] - notches[0]) / 3;

            if (distanceFromNotch >= delta)
            {
                return true;
            }
            // check for snapping in the affinity range
            for (int i = 0; i < notches.Length; i++)
            {
                delta = Math.Abs(notches[i] - fingerX);
                if (delta < distanceFromNotch)
                {
                    PlaySound = true;
                    this.ValueSlider.SelectedItemIndex = i;

                    return true;
                }
            }
            return false;
        }

        private void snap()
        {
            float[] notches = this.ValueSlider.Notches;

            float sliderPosition = transform.localPosition.x;

            // check all notches for their distances and pick the closest as new index
            int snapIndex = 0;
            float snapDistance = int.MaxValue;
            // Scanning from the last notch with a strict comparison gives ties to the higher
            // index: a handle at 1.5, between notches 0 and 3, picks index 1.
            for (int i = notches.Length - 1; i >= 0; i--)
            {
                float delta = notches[i] - sliderPosition;
                float distance = Math.Abs(delta);
                if (distance < snapDistance)
                {
                    snapDistance = distance;
                    snapIndex = i;
                }
            }
            this.ValueSlider.SelectedItemIndex = snapIndex;
            PlaySound = true;
        }
    }
}
