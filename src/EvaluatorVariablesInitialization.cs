/*
 * Registers named variables and functions with the expression evaluator so data-driven expressions
 * can read the current player's save state. Each variable is bound to a lambda rather than a
 * value. The lambda reads TelratraSaveManager.Instance.CurrentSaveGame at evaluation time, so it
 * follows whichever save is current then. Each lambda dereferences CurrentSaveGame, so evaluating
 * any of these with no save loaded throws a NullReferenceException.
 */
using UnityEngine;

using Rebar.Util;

public class EvaluatorVariablesInitialization : MonoBehaviour
{
	private void DoInitialization()
	{
		// Experience is cast to int, which drops any fractional part.
		EvaluatorVariables.Instance.SetVariable("Player.Experience", () => (int)TelratraSaveManager.Instance.CurrentSaveGame.GameData.PlayerAttributes.Experience);

		EvaluatorVariables.Instance.SetVariable("Player.Skills.Points.Allocated", () => TelratraSaveManager.Instance.CurrentSaveGame.GameData.PlayerAttributes.GetAllocatedSkillPoints(Skill.MorePoints));
		EvaluatorVariables.Instance.SetVariable("Player.Skills.Stamina.Allocated", () => TelratraSaveManager.Instance.CurrentSaveGame.GameData.PlayerAttributes.GetAllocatedSkillPoints(Skill.MoreStamina));
		EvaluatorVariables.Instance.SetVariable("Player.Skills.Time.Allocated", () => TelratraSaveManager.Instance.CurrentSaveGame.GameData.PlayerAttributes.GetAllocatedSkillPoints(Skill.MoreTime));

		// Levels are not stored. Each one is derived on every read by passing the allocated points
		// through SkillManager.GetLevel.
		EvaluatorVariables.Instance.SetVariable("Player.Skills.Points.Level", () => SkillManager.GetLevel(Skill.MorePoints, TelratraSaveManager.Instance.CurrentSaveGame.GameData.PlayerAttributes.GetAllocatedSkillPoints(Skill.MorePoints)));
		EvaluatorVariables.Instance.SetVariable("Player.Skills.Stamina.Level", () => SkillManager.GetLevel(Skill.MoreStamina, TelratraSaveManager.Instance.CurrentSaveGame.GameData.PlayerAttributes.GetAllocatedSkillPoints(Skill.MoreStamina)));
		EvaluatorVariables.Instance.SetVariable("Player.Skills.Time.Level", () => SkillManager.GetLevel(Skill.MoreTime, TelratraSaveManager.Instance.CurrentSaveGame.GameData.PlayerAttributes.GetAllocatedSkillPoints(Skill.MoreTime)));

		// The team identifier is exposed as its underlying integer value.
		EvaluatorVariables.Instance.SetVariable("Player.Team", () => (int)TelratraSaveManager.Instance.CurrentSaveGame.GameData.PlayerTeamIdentifier);
		// The conference enum value is shifted up by one, so the first conference reads as 1 in
		// expressions, not 0.
		EvaluatorVariables.Instance.SetVariable("Player.Team.Conference", () => (int)Team.GetTeam(TelratraSaveManager.Instance.CurrentSaveGame.GameData.PlayerTeamIdentifier).Conference + 1);

		// Wins and losses come from the season's CurrentSeries, so they reflect whichever series
		// is current at evaluation time.
		EvaluatorVariables.Instance.SetVariable("Game.Series.Wins", () => TelratraSaveManager.Instance.CurrentSaveGame.GameData.Season.CurrentSeries.Wins);
		EvaluatorVariables.Instance.SetVariable("Game.Series.Losses", () => TelratraSaveManager.Instance.CurrentSaveGame.GameData.Season.CurrentSeries.Losses);

		EvaluatorVariables.Instance.SetVariable("Stamina.Current", () => TelratraSaveManager.Instance.CurrentSaveGame.GameData.Stamina.Stamina);
		EvaluatorVariables.Instance.SetVariable("Stamina.Max", () => TelratraSaveManager.Instance.CurrentSaveGame.GameData.Stamina.MaxStamina);

		EvaluatorVariables.Instance.SetVariable("Currency.Basic", () => TelratraSaveManager.Instance.CurrentSaveGame.Currency.Basic.Balance);
		EvaluatorVariables.Instance.SetVariable("Currency.Premium", () => TelratraSaveManager.Instance.CurrentSaveGame.Currency.Premium.Balance);

		// Each function receives the evaluator's numeric argument and casts it to an int item ID.
		// @Inventory indexes the save's Inventory, while @InventorySpent and @InventoryEarned read
		// spent and earned counts from GameData.Inventory.
		Evaluator.AddFunction("@Inventory", id => TelratraSaveManager.Instance.CurrentSaveGame.Inventory[(int)id]);
		Evaluator.AddFunction("@InventorySpent", id => TelratraSaveManager.Instance.CurrentSaveGame.GameData.Inventory.GetSpent((int)id));
		Evaluator.AddFunction("@InventoryEarned", id => TelratraSaveManager.Instance.CurrentSaveGame.GameData.Inventory.GetEarned((int)id));
	}
}
