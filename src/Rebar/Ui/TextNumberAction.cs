namespace Rebar.Ui
{
    /// <summary>
    /// Counts the number shown in a text box from start to end, rounded to whole numbers.
    /// </summary>
    public class TextNumberAction : BezierAction
    {
        private readonly TextBox textBox;

        /// <summary>Format for int.ToString, e.g. "N0" for "1,200"; null shows plain digits.</summary>
        public string StringFormat { get; set; }

        public TextNumberAction(TextBox textBox, float duration, float start, float end)
            : base(duration, new float[][] { new float[] { start, end } })
        {
            this.textBox = textBox;
        }

        protected override void Update(float[] values)
        {
            textBox.Text = UnityEngine.Mathf.RoundToInt(values[0]).ToString(StringFormat);
        }
    }
}
