// The animators' clips that the prefabs' and scenes' code waits on (Anim): each clip with the animation events the code
// expects (see the engine stand-in's Animator): the dialogs' opening and closing, the team-play join bonus's spinner,
// the ladder rung beaten after being presented, the score pop-ups' and the team-play banner's animations.
using System;
using UnityEngine;

namespace PlayerHost
{
	public static partial class GameScenes
	{
		static partial void AnimParts()
		{
			// the play reward dialog opens on "Open" (its particles burst) and, dismissed by its button, destroys itself when its closing ends
			AlsoSetup(typeof(PlayRewardDialog), (c, asset) =>
			{
				var open = Clips(("open", 0.5f, new[] { (0.2f, "PlayParticles"), (0.45f, "OpenFinished") }), ("close", 0.3f, new[] { (0.25f, "CloseFinished") }));
				open.transitions = new[]
				{
					new AnimatorTransition { parameter = "Open", value = true, to = "open" },
					new AnimatorTransition { from = "open", parameter = "Open", value = false, to = "close" },
				};
				((PlayRewardDialog)c).Animator = Animated(c, open);
				((PlayRewardDialog)c).Buttons = new[] { MenuButton<Rebar.Ui.NinePointButton>(c, "OK", c, "Yes", asset) };   // it dismisses the dialog
			});
			// the team-play join bonus dialog opens and closes by its triggers; its spinner's spin picks the prize
			AlsoSetup(typeof(TeamPlayJoinBonusDialog), (c, asset) => ((TeamPlayJoinBonusDialog)c).Animator =
				Animated(c, Clips(("open", 0.5f, new[] { (0.45f, "OpenFinished") }), ("close", 0.3f, new[] { (0.25f, "CloseFinished") }))));
			AlsoSetup(typeof(TeamPlayBonusSpinController), (c, asset) => Animated(c, Clips(("spin", 3f, new[] { (2.9f, "GameSelected") }))));
			// a score pop-up plays as it appears: its particles, then it removes its holder
			AlsoSetup(typeof(TargetTextEffect), (c, asset) =>
			{
				var effect = Clips(("effect", 1.5f, new[] { (0f, "StartParticles"), (1.4f, "EffectFinished") }));
				effect.entryState = "effect";
				Animated(c, effect);
			});
			// the rung presented as the current one, beaten, burns and then tells the ladder (its team-play hints)
			AlsoSetup(typeof(LadderRung), (c, asset) =>
			{
				var rung = Clips(("present", 0.5f, new (float, string)[0]), ("skip present", 0f, new (float, string)[0]),
					("beaten", 1f, new[] { (0.3f, "PlayFireParticle"), (0.95f, "PresentToBeatenAnimationFinished") }));
				rung.transitions = new[]
				{
					new AnimatorTransition { parameter = "current", value = true, to = "present" },
					new AnimatorTransition { from = "present", parameter = "beaten", value = true, to = "beaten" },
					new AnimatorTransition { from = "skip present", parameter = "beaten", value = true, to = "beaten" },
				};
				c.GetComponent<Animator>().runtimeAnimatorController = rung;
			});
		}

		/// <summary>A setup for the type run after the one it already has (if any).</summary>
		static void AlsoSetup(Type type, Action<Component, bool> setup)
		{
			Setups[type] = Setups.TryGetValue(type, out var before) ? (c, asset) => { before(c, asset); setup(c, asset); } : setup;
		}

		/// <summary>The component's object's animator (added if it has none), playing the clips.</summary>
		static Animator Animated(Component c, RuntimeAnimatorController clips)
		{
			var animator = c.GetComponent<Animator>() ?? c.gameObject.AddComponent<Animator>();
			animator.runtimeAnimatorController = clips;
			return animator;
		}
	}
}
