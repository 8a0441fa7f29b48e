/*
 * Moves the player's saved difficulty modifier after each game, using tuning values read by key
 * from Belvaren.Instance.DifficultyMultiplier. AdjustDifficulty classifies the result by winner
 * and by margin, adds the matching configured delta to the save's PlayerAttributes, then clamps
 * the total between GetMinMultiplier and GetMaxMultiplier.
 */
using Rebar.Util;

public class DifficultyModifier
{
	private const string DifficultyModiferDictionaryKey = "DifficultyMultiplier";

	private const string MaxMultiplierKey = "MaxMultiplier";
	private const string MinMultiplierKey = "MinMultiplier";

	private const string CloseGameThresholdKey = "CloseGameThreshold";
	private const string BigLossModifierKey = "BigLossModifier";
	private const string BigWinModifierKey = "BigWinModifier";
	private const string SmallLossModifierKey = "SmallLossModifier";
	private const string SmallWinModifierKey = "SmallWinModifier";

	public static void AdjustDifficulty(SaveGame saveGame, int playerScore, int computerScore)
	{
		var modifier = Belvaren.Instance.DifficultyMultiplier;
		// A tie counts as a loss, because only a strictly higher player score is a win.
		var won = playerScore > computerScore;

		float winningScore = won ? playerScore : computerScore;
		float losingScore = won ? computerScore : playerScore;
		// This is true when the winner beats the loser by more than the threshold fraction, and
		// then the Big modifiers apply. With a threshold of 0.5, a 10 to 6 game gives 10 > 9 and
		// selects Big, while 10 to 8 selects Small. A missing threshold key reads as 0, so any
		// non-tie then picks Big.
		bool closeGame = winningScore > losingScore * (1f + modifier.Get(CloseGameThresholdKey, 0f));

		float modifierChange;
		if(closeGame)
		{
			if(won)
			{
				modifierChange = modifier.Get(BigWinModifierKey, 0f);
			}
			else
			{
				modifierChange = modifier.Get(BigLossModifierKey, 0f);
			}
		}
		else
		{
			if(won)
			{
				modifierChange = modifier.Get(SmallWinModifierKey, 0f);
			}
			else
			{
				modifierChange = modifier.Get(SmallLossModifierKey, 0f);
			}
		}

		var attributes = saveGame.GameData.PlayerAttributes;
		attributes.DifficultyModifier += modifierChange;
		// The clamp runs after the delta is added, so the stored value ends inside the configured
		// range. Both bounds default to 0 when their keys are absent.
		if(attributes.DifficultyModifier < GetMinMultiplier())
		{
			attributes.DifficultyModifier = GetMinMultiplier();
		}
		else if(attributes.DifficultyModifier > GetMaxMultiplier())
		{
			attributes.DifficultyModifier = GetMaxMultiplier();
		}
	}

	public static float GetMinMultiplier()
	{
		return Belvaren.Instance.DifficultyMultiplier.Get(MinMultiplierKey, 0f);
	}

	public static float GetMaxMultiplier()
	{
		return Belvaren.Instance.DifficultyMultiplier.Get(MaxMultiplierKey, 0f);
	}
}
