// Stand-in for the Unity engine: Canvas and CanvasGroup. Nothing is drawn; values set are kept.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}
}
