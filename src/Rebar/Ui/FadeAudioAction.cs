using UnityEngine;
using UnityEngine.UI;

using Rebar.Util;

namespace Rebar.Ui
{
    /** FadeAudioActions are BezierActions that modify the volume of the passed audio source. */
    public class FadeAudioAction : BezierAction
    {
        private AudioSource source;
        private bool resetFirstPoint;

        /** Setting up a fade action with a start volume means the action starts on that volume, whereas
            with a single end volume, the action will keep the current volume as the beginning, and go towards
            the passed volume.
        */
        public FadeAudioAction(AudioSource source, float duration, float startVolume, float endVolume):
            this(source, duration, new float[] { startVolume, endVolume }, false)
        {
        }

        public FadeAudioAction(AudioSource source, float duration, float endVolume):
            this(source, duration, new float[] { 0, endVolume }, true)
        {
        }

        /** Setting the volume over 0 seconds will cause an IMMEDIATE change in volume to the passed value. */
        public FadeAudioAction(AudioSource source, float volume):
            this(source, 0, new float[] { volume }, false)
        {
        }

        public FadeAudioAction(AudioSource source, float duration, float[] controlPoints, bool shouldResetFirstPoint):
            base(duration, new float[][] { controlPoints })
        {
            this.source = source;
            resetFirstPoint = shouldResetFirstPoint;
        }

        protected override void PrepareForFirstUpdate()
        {
            if (resetFirstPoint)
            {
                // The source's current volume is captured as the start, so the fade continues from
                // whatever volume is playing at that moment.
                ControlPoints[0][0] = source.volume;
            }
        }

        protected override void Update(float[] values)
        {
            source.volume = values[0];
        }
    }
}
