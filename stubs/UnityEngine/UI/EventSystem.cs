// Stand-in for the Unity engine: the uGUI event system (UIBehaviour, EventSystem, event data, handler
// interfaces). Nothing is clicked or raycast here; EventSystem.current follows enabled event systems as in Unity.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
	}

	public class EventSystem : UIBehaviour
	{
		private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

		// The first enabled event system, null when none is enabled.
		public static EventSystem current
		{
			get { return enabledSystems.Count > 0 ? enabledSystems[0] : null; }
		}

		protected virtual void OnEnable()
		{
			enabledSystems.Add(this);
		}

		protected virtual void OnDisable()
		{
			enabledSystems.Remove(this);
		}
	}

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public interface IEventSystemHandler
	{
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}
}
