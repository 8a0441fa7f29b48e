/*
 * Holds the selected position of a notched slider and keeps its handle on the matching notch.
 * Awake attaches a SliderHandle to the handle object and spreads SliderPositions notches evenly
 * between HandleLeftX and HandleRightX. Setting SelectedItemIndex moves the handle, plays the tick
 * sound when the handle has asked for it, and raises ValueChange when the index differs from the
 * previous one.
 */
using System;
using UnityEngine;

namespace Rebar.Ui
{
    public class ValueSlider : MonoBehaviour
    {
        public GameObject SliderHandle;

        public float HandleLeftX;
        public float HandleRightX;
        public int SliderPositions;

        public AudioClip TickSound;

        private int selectedIndex = 0;
        private SliderHandle handle;
        private float[] notches;

        public event EventHandler<ValueChangeEventArgs> ValueChange;

        private void Awake()
        {
            handle = SliderHandle.AddComponent<SliderHandle>();
            handle.ValueSlider = this;

            notches = new float[SliderPositions];
            // With HandleLeftX -2, HandleRightX 2 and 5 positions, the spacing is 1 and the
            // notches are -2, -1, 0, 1 and 2.
            float space = (HandleRightX - HandleLeftX) / (SliderPositions - 1);
            for (int i = 0; i < SliderPositions; ++i)
            {
                notches[i] = HandleLeftX + ((space * i));
            }
        }

        public float[] Notches
        {
            get { return this.notches; }
        }

        public int SelectedItemIndex
        {
            get { return this.selectedIndex; }
            set
            {
                // Returns early only when the index is unchanged and the handle already sits on
                // its notch. The value must lie within the notch array, or indexing it throws.
                if (value == selectedIndex && Math.Abs(handle.transform.localPosition.x - notches[value]) < Single.Epsilon)
                {
                    return;
                }

                if (handle.PlaySound)
                {
                    if (TickSound != null)
                    {
                        AudioSource.PlayClipAtPoint(TickSound, Vector3.zero);
                    }
                    handle.PlaySound = false;
                }

                int prev = this.selectedIndex;
                this.selectedIndex = value;

                Vector2 handlePosition = handle.transform.localPosition;
                handlePosition.x = notches[value];
                handle.transform.localPosition = handlePosition;

                if (prev != value)
                {
                    OnValueChange(new ValueChangeEventArgs(value, prev));
                }
            }
        }

        protected virtual void OnValueChange(ValueChangeEventArgs e)
        {
            // Copying the delegate to a local keeps a handler removed after the null check from
            // causing a call on null.
            EventHandler<ValueChangeEventArgs> handler = ValueChange;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }

    public class ValueChangeEventArgs : EventArgs
    {
        public int Value { get; private set; }
        public int PreviousValue { get; private set; }

        /// <summary>
        /// Only code in this assembly can create these arguments.
        /// </summary>
        internal ValueChangeEventArgs(int value, int previous)
        {
            this.Value = value;
            this.PreviousValue = previous;
        }
    }
}
