// Stand-in for the Unity engine: animation (legacy Animation, Animator and its state machine types).
// Nothing is animated: the state asked for, the parameters and the speed are kept and read back.
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	// The state an Animator is in: here the one last asked for with Play, at the time it was asked for.
	public struct AnimatorStateInfo
	{
		private readonly string m_Name;
		private readonly float m_NormalizedTime;

		internal AnimatorStateInfo(string name, float normalizedTime)
		{
			m_Name = name;
			m_NormalizedTime = normalizedTime;
		}

		public float normalizedTime { get { return m_NormalizedTime; } }

		public bool IsName(string name) { return m_Name != null && m_Name == name; }
	}

	public abstract class StateMachineBehaviour : Object
	{
		// Called by a state machine when one of its states is entered; none runs headless.
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}
	}

	public class Animator : Behaviour
	{
		// Replaced on each change, so a shallow clone (Instantiate) never shares later changes.
		private Dictionary<string, bool> bools = new Dictionary<string, bool>();

		public float speed = 1f;
		public RuntimeAnimatorController runtimeAnimatorController;

		// The state most recently asked for with Play, per layer (-1, "any layer", counts as layer 0).
		private Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();

		public void Play(string stateName) { Play(stateName, -1, 0f); }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			states = new Dictionary<int, AnimatorStateInfo>(states);
			states[layer < 0 ? 0 : layer] = new AnimatorStateInfo(stateName, normalizedTime);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info;
			return states.TryGetValue(layerIndex, out info) ? info : new AnimatorStateInfo();
		}

		public void SetBool(string name, bool value)
		{
			bools = new Dictionary<string, bool>(bools);
			bools[name] = value;
		}

		public bool GetBool(string name)
		{
			bool value;
			return bools.TryGetValue(name, out value) && value;
		}

		// A trigger is a bool that a transition resets when it fires; no transitions run here, so it
		// stays set (GetBool reads it, as in Unity).
		public void SetTrigger(string name) { SetBool(name, true); }
	}

	public class Animation : Behaviour
	{
		private bool playing;

		public bool isPlaying { get { return playing; } }

		public bool Play()
		{
			playing = true;
			return true;
		}

		public void Stop() { playing = false; }
	}
}
