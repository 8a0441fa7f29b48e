using UnityEngine;

namespace Rebar.Ui
{
    /// <summary>
    /// Shows a fraction from 0 to 1 by stretching its Fill along x: the Fill's authored x scale
    /// is the full bar.
    /// </summary>
    public class ProgressBar : MonoBehaviour
    {
        public Transform Fill;

        private float progress;
        private float fullScaleX = float.NaN;

        public float Progress
        {
            get { return progress; }
            set
            {
                progress = Mathf.Clamp01(value);
                if (Fill == null) return;
                if (float.IsNaN(fullScaleX))
                {
                    fullScaleX = Fill.localScale.x;
                }
                Vector3 scale = Fill.localScale;
                scale.x = fullScaleX * progress;
                Fill.localScale = scale;
            }
        }
    }
}
