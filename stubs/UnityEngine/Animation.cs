// Stand-in for the Unity engine: animation (legacy Animation, Animator and its state machine types).
// Nothing is animated (no pose changes), but an Animator plays its controller's clip named by Play, SetTrigger or a
// transition on a bool parameter in game time (times its speed), sends the clip's animation events and enables the
// behaviours the clip turns on, as Unity does.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips = new AnimationClip[0];
		public string entryState;   // the clip the animator starts in (Unity: the layer's default state), if any
		public AnimatorTransition[] transitions = new AnimatorTransition[0];
	}

	// A transition of the state machine: setting the bool parameter to the value leads from the state "from" (any state
	// when null) into the state "to", whose clip plays.
	public class AnimatorTransition
	{
		public string from;
		public string parameter;
		public bool value;
		public string to;
	}

	public class AnimationClip : Object
	{
		public float length;
		public AnimationEvent[] events = new AnimationEvent[0];
		public System.Type[] enables = new System.Type[0];   // behaviours of the object whose "enabled" the clip turns on
	}

	// A message sent to the animated object's scripts when its clip passes the time.
	public class AnimationEvent
	{
		public float time;
		public string functionName;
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

		private AnimationClip playing;
		private string state;   // the state the animator is in (it stays there when the clip ends)
		private float clipTime;
		private bool entered;
		private string[] triggered = new string[0];   // replaced, never changed: a copy made by Instantiate keeps its own

		// A state or trigger plays the controller's clip of that name; a bool takes the transitions the controller has for it.
		public void Play(string stateName) { Play(stateName, 0, 0f); }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			AnimationClip clip = runtimeAnimatorController != null
				? System.Array.Find(runtimeAnimatorController.animationClips, c => c.name == stateName) : null;
			if (clip == null) return;
			playing = clip;
			state = stateName;
			clipTime = normalizedTime * clip.length;
			foreach (System.Type type in clip.enables)
				if (GetComponent(type) is Behaviour behaviour) behaviour.enabled = true;
		}

		public void SetBool(string name, bool value)
		{
			if (runtimeAnimatorController == null) return;
			foreach (AnimatorTransition t in runtimeAnimatorController.transitions)
				if (t.parameter == name && t.value == value && (t.from == null || t.from == state) && t.to != state) { Play(t.to); return; }
		}

		// A trigger leads once into its state; the state machine has moved on when it comes again.
		public void SetTrigger(string name)
		{
			if (System.Array.IndexOf(triggered, name) >= 0) return;
			triggered = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Append(triggered, name));
			Play(name);
		}

		// Called each frame by the player loop: the clip moves on and sends the events it passes.
		internal void Step(float deltaTime)
		{
			if (!enabled) return;
			if (!entered && (entered = true) && playing == null && runtimeAnimatorController != null && runtimeAnimatorController.entryState != null)
				Play(runtimeAnimatorController.entryState);
			if (playing == null) return;
			AnimationClip clip = playing;
			float from = clipTime;
			clipTime += deltaTime * speed;
			foreach (AnimationEvent e in clip.events)
				if (e.time >= from && e.time < clipTime && this) gameObject.SendMessage(e.functionName, SendMessageOptions.DontRequireReceiver);
			if (playing == clip && clipTime >= clip.length) playing = null;
		}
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
