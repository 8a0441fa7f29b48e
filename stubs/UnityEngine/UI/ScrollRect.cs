// Stand-in for the Unity engine: uGUI ScrollRect. Nothing scrolls here; the positions set are kept.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		public RectTransform content { get; set; }

		public RectTransform viewport { get; set; }

		public bool horizontal { get; set; } = true;

		public bool vertical { get; set; } = true;

		public float horizontalNormalizedPosition { get; set; }

		public float verticalNormalizedPosition { get; set; }
	}
}
