// Stand-in for the Unity engine: uGUI selectables (Selectable, Button, Toggle, InputField). Nothing is
// clicked here; values set are kept and read back.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;

		public virtual bool IsInteractable()
		{
			return interactable;
		}
	}

	public class Button : Selectable
	{
	}

	public class Toggle : Selectable
	{
		public bool isOn { get; set; }
	}

	public class InputField : Selectable
	{
		private string content = string.Empty;

		// A null text is kept as the empty string, as in Unity.
		public string text
		{
			get { return content; }
			set { content = value ?? string.Empty; }
		}
	}
}
