// Stand-in for the Unity engine: uGUI selectables (Selectable, Button, Toggle, ToggleGroup, InputField). Values set are
// kept and read back; a button clicked (OnPointerClick, as a touch lifted on it) runs its onClick listeners; a toggle
// clicked flips isOn, and a change of isOn runs its onValueChanged listeners (a toggle of a group turned on turns the
// group's others off; one on stays on when clicked unless the group allows none on).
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
