using UnityEngine;

/// <summary>Manages the players currency within the game.</summary>
/// <remarks>A mix of free currency (e.g. 'basic' currency) and paid for
/// currency (e.g. 'premium' currency) can be stored and used in the game.
/// This class allows access to both.</remarks>
public class CurrencyManager
{	
	/// <summary>Basic currency; free to play currency that can be purchased.</summary>
	public readonly Currency Basic;
	
	/// <summary>Premium currency; paid for currency that can be purchased.</summary>
	public readonly Currency Premium;
	
	/// <summary>The SaveGame that this object is managing currency for.</summary>
	private readonly SaveGame saveGame;
	
	/// <summary>Initialize the CurrencyManager.</summary>
	/// <param name="saveGame">The SaveGame that this object is managing currency within.</param>
	public CurrencyManager(SaveGame saveGame)
	{
		this.saveGame = saveGame;
		Basic = new Currency(saveGame,CurrencyType.Basic);
		Premium = new Currency(saveGame,CurrencyType.Premium);
	}
	
	/// <summary>Get the currency for a given CurrencyType.</summary>
	/// <param name="currency">The desired CurrencyType.</param>
	/// <returns>A Currency of that type.</returns>
	public Currency GetCurrency(CurrencyType currency)
	{
		switch(currency)
		{
			case CurrencyType.Basic: 
				return Basic;
			case CurrencyType.Premium:
				return Premium;
			// Callers get null for an unknown currency type.
			default: return null;
		}
	}
	
	/// <summary>Award the standard payout for season play.</summary>
	/// <returns>The payout that was awarded.</returns>
	public CurrencyManager.Payout AwardStandardPayout(string awardType)
	{
		// Uses a BelvarenTime built with zero offsets.
		return AwardStandardPayout(awardType, new BelvarenTime(saveGame, 0, 0));
	}

	/// <summary>Award the standard payout for season play.</summary>
	/// <param name="time">The time to payout.</param>
	/// <returns>The payout that was awarded.</returns>
	public CurrencyManager.Payout AwardStandardPayout(string awardType, BelvarenTime time)
	{
		// Reads the payout first, then awards both parts; a zero or negative part is not awarded.
		CurrencyManager.Payout get = GetStandardPayout (awardType, time);

		Basic.AwardInGame(get.Basic);
		Premium.AwardInGame(get.Premium);
		
		return get;
	}

	/// <summary>Get the standard payout for season play.</summary>
	/// <returns>The standard payout.</returns>
	public CurrencyManager.Payout GetStandardPayout(string awardType)
	{
		return GetStandardPayout(awardType, new BelvarenTime(saveGame, 0, 0));
	}
	
	/// <summary>Get the standard payout for season play.</summary>
	/// <param name="time">The time to payout.</param>
	/// <returns>The standard payout.</returns>
	public CurrencyManager.Payout GetStandardPayout(string awardType, BelvarenTime time)
	{				
		Belvaren d = Belvaren.Instance;
		// Missing config values default to 0, and doubles are rounded to the nearest int.
		int basic = Mathf.RoundToInt((float)d.GetValue("Payouts." + awardType +".Basic",time,null,0d));
		int premium = Mathf.RoundToInt((float)d.GetValue("Payouts." + awardType + ".Premium",time,null,0d));
		
		CurrencyManager.Payout returnedPayout = new CurrencyManager.Payout (basic, premium);
		return returnedPayout;
	}

	/// <summary>A structure representing a payout in the game.</summary>
	/// <remarks>A player can be paid out both basic, and premium currency.</remarks>
	public struct Payout
	{
		/// <summary>Basic currency earned.</summary>
		public readonly int Basic;
		
		/// <summary>Premium currency earned.</summary>
		public readonly int Premium;
	
		public Payout(int basic, int premium)
		{
			this.Basic = basic;
			this.Premium = premium;
		}
	}
}
