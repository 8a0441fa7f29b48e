// Stand-in for the Unity engine: uGUI graphics (Graphic, MaskableGraphic, Image, Text). Nothing is drawn;
// values set are kept and read back.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		private Color graphicColor = Color.white;

		public virtual Color color
		{
			get { return graphicColor; }
			set { graphicColor = value; }
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Image : MaskableGraphic
	{
		private float fill = 1f;

		public Sprite sprite { get; set; }

		// Kept between 0 and 1, as in Unity.
		public float fillAmount
		{
			get { return fill; }
			set { fill = Mathf.Clamp01(value); }
		}
	}

	public class Text : MaskableGraphic
	{
		private string content = string.Empty;

		// A null text is kept as the empty string, as in Unity.
		public virtual string text
		{
			get { return content; }
			set { content = value ?? string.Empty; }
		}
	}
}
