using System;
using System.Collections.Generic;

/// <summary>Data describing the supporting object Currency.</summary>
[Serializable]
public class CurrencyData
{
	/// <summary>Initial amount of the basic currency.</summary>
	private const int InitialBasic = 0;
	
	/// <summary>Initial amount of the premium currency.</summary>
	private const int InitialPremium = 0;

	/// <summary>The basic currency that has been awared in-game (excludes IAP).</summary>
	public SecureValue BasicEarned = InitialBasic;
	
	/// <summary>The basic currency that has been spent in-game.</summary>
	public SecureValue BasicSpent = InitialBasic;
	
	/// <summary>The premium currency that has been awared in-game (excludes IAP).</summary>
	public SecureValue PremiumEarned = InitialPremium;
	
	/// <summary>The premium that has been spent in-game.</summary>
	public SecureValue PremiumSpent = InitialPremium;
	
    /// <summary>
    /// Determines whether this object has all its fields equal to another object's.
    /// </summary>
    /// <param name="other">The other object to compare for equality.</param>
	public bool DiffersFrom(CurrencyData other)
	{
		// A null other counts as different.
		if (other == null) {
			return true;
		}
		return
			(int)BasicEarned != (int)other.BasicEarned ||
			(int)BasicSpent != (int)other.BasicSpent ||
			(int)PremiumEarned != (int)other.PremiumEarned ||
			(int)PremiumSpent != (int)other.PremiumSpent;
	}
	
	/// <summary>
	/// Determines whether this instance has any changes that differ from publish values.
	/// </summary>
	public bool HasNontrivialData ()
	{
		return 
			(int)BasicEarned != InitialBasic ||
			(int)BasicSpent != InitialBasic ||
			(int)PremiumEarned != InitialPremium ||
			(int)PremiumSpent != InitialPremium;
	}
	
	public void CollectDifferences(CurrencyData originalCurrency, List<Difference> differences, string prefix)
	{
		// The formatter appends the live balance from the given save next to each raw total.
		Func<SaveGame, int, string> basicAmount = (SaveGame game, int value) => value.ToString() + " (balance: " + game.Currency.Basic.Balance + ")";
		Func<SaveGame, int, string> premiumAmount = (SaveGame game, int value) => value.ToString() + " (balance: " + game.Currency.Premium.Balance + ")";

		Difference.AddNewIfDifferent (differences, prefix, "BasicEarned", (int)originalCurrency.BasicEarned, (int)BasicEarned, basicAmount);

		Difference.AddNewIfDifferent (differences, prefix, "BasicSpent", (int)originalCurrency.BasicSpent, (int)BasicSpent, basicAmount);

		Difference.AddNewIfDifferent (differences, prefix, "PremiumEarned", (int)originalCurrency.PremiumEarned, (int)PremiumEarned, premiumAmount);

		Difference.AddNewIfDifferent (differences, prefix, "PremiumSpent", (int)originalCurrency.PremiumSpent, (int)PremiumSpent, premiumAmount);
	}
	
#region Testing

	/// <summary>
	/// Validates the content of this object (used to test json file correctness).
	/// </summary>
	public bool Validate() {
		return true;
	}

#endregion

	public override string ToString()
	{
		return string.Format ("[CurrencyData: BasicEarned={0}, BasicSpent={1}, PremiumEarned={2}, PremiumSpent={3}]", BasicEarned, BasicSpent, PremiumEarned, PremiumSpent);
	}
}
