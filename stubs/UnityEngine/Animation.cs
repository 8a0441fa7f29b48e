// Stand-in for the Unity engine: animation (legacy Animation, Animator and its state machine types).
// Nothing is animated (no pose changes, SetBool changes nothing), but an Animator plays its controller's clip named
// by Play or SetTrigger in game time (times its speed) and sends the clip's animation events, as Unity does.
namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips = new AnimationClip[0];
		public string entryState;   // the clip the animator starts in (Unity: the layer's default state), if any
	}

	public class AnimationClip : Object
	{
		public float length;
		public AnimationEvent[] events = new AnimationEvent[0];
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
		private float clipTime;
		private bool entered;
		private string[] triggered = new string[0];   // replaced, never changed: a copy made by Instantiate keeps its own

		// No state machine runs headless: a state or trigger plays the controller's clip of that name, bools change nothing.
		public void Play(string stateName) { Play(stateName, 0, 0f); }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			AnimationClip clip = runtimeAnimatorController != null
				? System.Array.Find(runtimeAnimatorController.animationClips, c => c.name == stateName) : null;
			if (clip == null) return;
			playing = clip;
			clipTime = normalizedTime * clip.length;
		}

		public void SetBool(string name, bool value) { }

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
