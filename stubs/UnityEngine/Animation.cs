// Stand-in for the Unity engine: animation (legacy Animation, Animator and its state machine types).
// Nothing is animated: Play, SetBool and SetTrigger change nothing; the speed is kept.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	// The state an Animator is in; passed to state machine behaviours, none of which runs headless.
	public struct AnimatorStateInfo
	{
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
		public float speed = 1f;
		public RuntimeAnimatorController runtimeAnimatorController;

		// No state machine runs headless: states, bools and triggers asked for change nothing.
		public void Play(string stateName) { }

		public void Play(string stateName, int layer, float normalizedTime) { }

		public void SetBool(string name, bool value) { }

		public void SetTrigger(string name) { }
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
