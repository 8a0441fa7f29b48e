// Stand-in for the Unity engine: uGUI selectables (Selectable, Button, Toggle, ToggleGroup, InputField). Values set are
// kept and read back; a button clicked (OnPointerClick, as a touch lifted on it) runs its onClick listeners; a toggle
// clicked flips isOn, and a change of isOn runs its onValueChanged listeners (a toggle of a group turned on turns the
// group's others off; one on stays on when clicked unless the group allows none on); an input field clicked opens the
// on-screen keyboard on its text and takes the keyboard's text as its own until the keyboard is done (no character limit
// or events: the game sets none and listens to none).
using System;
using UnityEngine.Events;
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

	public class Button : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		// A click reaches the listeners only while the button is active, enabled and interactable, as in Unity.
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (isActiveAndEnabled && IsInteractable()) m_OnClick.Invoke();
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool>
		{
		}

		public ToggleGroup group;
		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] private bool m_IsOn;

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				if (value && group != null)
					foreach (var other in Object.FindObjectsOfType<Toggle>()) if (other != this && other.group == group) other.isOn = false;
				onValueChanged.Invoke(value);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (isActiveAndEnabled && IsInteractable() && !(m_IsOn && group != null && !group.allowSwitchOff)) isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		public bool allowSwitchOff;
	}

	public class InputField : Selectable, IPointerClickHandler
	{
		private string content = string.Empty;
		private TouchScreenKeyboard keyboard;

		// A null text is kept as the empty string, as in Unity.
		public string text
		{
			get { return content; }
			set { content = value ?? string.Empty; }
		}

		// A tap on the field opens the keyboard on its text, as on a phone, while it is active, enabled and interactable.
		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (isActiveAndEnabled && IsInteractable())
				keyboard = TouchScreenKeyboard.Open(content, TouchScreenKeyboardType.Default, true, false, false, false, string.Empty);
		}

		// The field shows what is on the open keyboard each frame; once the keyboard is done the edit ends.
		protected virtual void LateUpdate()
		{
			if (keyboard == null) return;
			text = keyboard.text;
			if (keyboard.done) keyboard = null;
		}
	}
}
