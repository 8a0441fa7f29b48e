using UnityEngine;

namespace Rebar.Ui
{
    /// <summary>
    /// Writes the frame rate into the TextBox on its object, averaged over each Interval of real
    /// time.
    /// </summary>
    public class UpdateFPSLabel : MonoBehaviour
    {
        public float Interval = 0.5f;

        private TextBox label;
        private int frames;
        private float intervalStart;

        private void Start()
        {
            label = GetComponent<TextBox>();
            intervalStart = Time.realtimeSinceStartup;
        }

        private void Update()
        {
            frames++;
            float elapsed = Time.realtimeSinceStartup - intervalStart;
            if (elapsed < Interval) return;
            if (label != null)
            {
                label.Text = (frames / elapsed).ToString("0.0") + " FPS";
            }
            frames = 0;
            intervalStart += elapsed;
        }
    }
}
