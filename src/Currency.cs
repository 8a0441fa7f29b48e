using System;

/// <summary>Represents currency in a particular SaveGame.</summary>
/// <remarks>Currency can either be basic, or premium.  This 
/// class can represent either, depending on the value passed 
/// to it at construct time.</remarks>
public class Currency
{
	private CurrencyData currency;   
	private SaveGame saveGame;
	private CurrencyType Type;
	

	/// <summary>Initializes the currency.</summary>
	/// <param name="saveGame">The save game owning this currency.</param>
	/// <param name="type">The type of this currency; is it free, or is it paid for?</param>
	public Currency(SaveGame saveGame, CurrencyType type)
	{
		this.saveGame = saveGame;
			
		// Holds the save's CurrencyData directly, so earned and spent totals write into the save.
		currency = saveGame.GameData.Currency;
		this.Type = type;				
	}
	
	/// <summary>Indicate to this object that an IAP has been made.</summary>
	public void IAPCompleted()
	{
		if (Type == CurrencyType.Premium)
		{
			AnalyticsVariables.SetPremium_currency_iapBecauseGameplay(saveGame.Transactions.GetInventory(CoinType.PremiumCurrency));
			AnalyticsVariables.SetPremium_currency_balanceBecauseGameplay(Balance);
		}
		else
		{
			AnalyticsVariables.SetBasic_currency_iapBecauseGameplay(saveGame.Transactions.GetInventory(CoinType.BasicCurrency));
			AnalyticsVariables.SetBasic_currency_balanceBecauseGameplay(Balance);
		}
	}

	/// <summary>
	/// Updates the total amount awarded from offers.
	/// </summary>
	/// <param name="newTotalAmountAwardedForOffers">New total amount awarded for offers.</param>
	public void UpdateTotalAwardedFromOffers(int newTotalAmountAwardedForOffers)
	{
		if (Type == CurrencyType.Premium) {
			// Returns how much the offer total grew since the last stored total; only growth is
			// reported.
			int tapjoyDifference = saveGame.Transactions.SetTapjoyTotal (newTotalAmountAwardedForOffers);
			
			if(tapjoyDifference > 0)
			{
				SeasonData season = saveGame.GameData.Season;
				
				StatsData stats = saveGame.Stats.Data;
				
				AnalyticsEvents.TelratraOfferCompletedUnity(
					tapjoyDifference,
					ExperienceManager.LevelForExperience(saveGame.GameData.PlayerAttributes.Experience),
					season.SeasonNumber,
					season.SeriesNumber,
					stats.CurrentLosingGameStreak,
					stats.CurrentWinningGameStreak,
					saveGame.Currency.Premium.Balance,
					saveGame.Currency.Basic.Balance,
					stats.TapjoyOfferCount++,
					stats.SessionCount
					);
					
				AnalyticsVariables.SetPremium_currency_offerBecauseGameplay(saveGame.Transactions.GetTapjoyMergedCurrency());
				AnalyticsVariables.SetPremium_currency_balanceBecauseGameplay(Balance);
			}
		}
		else
			throw new System.InvalidOperationException ("Basic currency cannot be obtained by completing offers.");
	}
	
	/// <summary>Award currency to the player in-game.</summary>
	/// <remarks>Awarded completely in game; no IAP (or tapjoy custom
	/// rewards) involved.</remarks>
	/// <param name="amount">How much currency to award?  Only positive amounts are awarded.</param>
	public void AwardInGame(int amount)
	{
		// Zero and negative amounts are silently ignored.
		if(amount > 0) {
			if (Type == CurrencyType.Premium) {
				currency.PremiumEarned += amount;
				AnalyticsEvents.TelratraUpdatePremiumCurrency(currency.PremiumSpent, Balance, currency.PremiumEarned);
			}
			else 
			{
				currency.BasicEarned += amount;
				AnalyticsEvents.TelratraUpdateBasicCurrency(currency.BasicSpent, Balance, currency.BasicEarned);
			}
		}
	}
	/// <summary>Spend currency based on IAP.</summary>
	/// <param name="amount">How much are you spending?</param>
	/// <param name="saveGame">Current saveGame object.</param>
	/// <param name="source">What is the source of the coins? (coinstore, gameplay, startercoins, etc.)</param>
	/// <param name="good">For each coinstore or store item, it's going to be assigned an index and it will be passed.</param>
	public bool Spend(int amount, int good, int goodQuantity, SaveGame saveGame, String source)
	{
		// Negative amounts and amounts over the balance fail and are logged, and nothing is spent.
		if(amount <= Balance && amount >= 0)
		{
			DoSpend(amount);
			return true;
		}
		else
		{
			LogCurrencyWasInsufficient(amount, good, goodQuantity, saveGame, source);
			return false;
		}
	}
	
	/// <summary>Log when there is an insufficient amount of coins while trying to buy an IAP.</summary>
	/// <param name="purchaseAmount">How much are you spending?</param>
	/// <param name="saveGame">Current saveGame object.</param>
	/// <param name="source">What is the source of the coins? (coinstore, gameplay, startercoins, etc.)</param>
	/// <param name="storeItemID">For each coinstore or store item, it's going to be assigned an index and it will be passed.</param>
	private void LogCurrencyWasInsufficient(int purchaseAmount, int storeItemID, int goodQuantity, SaveGame saveGame, String source)
	{		
		SeasonData season = saveGame.GameData.Season;
		AnalyticsEvents.TelratraCurrencyWasInsufficient(
			((((int)Type) == 0) ? 1 : 2),
			/*character_level*/ExperienceManager.LevelForExperience(saveGame.GameData.PlayerAttributes.Experience),
			season.SeasonNumber,
			season.SeriesNumber,
			(season.CurrentSeries.Wins + season.CurrentSeries.Losses),
			saveGame.Currency.Premium.Balance, 
			saveGame.Currency.Basic.Balance, 
			storeItemID
			);
	}

	/// <summary>How much of this currency does the player have?</summary>
	public int Balance
	{
		get { 

			// Balance is purchased inventory plus in-game earned minus in-game spent, e.g. 100 +
			// 20 - 30 = 90.
			if (Type == CurrencyType.Premium)
				return (int)saveGame.Transactions.GetTotalPremiumCurrency() +
							currency.PremiumEarned -
							currency.PremiumSpent;
			else
				return (int)saveGame.Transactions.GetInventory(CoinType.BasicCurrency) +
							currency.BasicEarned -
							currency.BasicSpent; 
		}
	}
	
	
	/// <summary>What type of currency is this object?</summary>
	public CurrencyType CurrencyType
	{
		get { return Type; }
	}
	
	/// <summary>Actually spend an amount in game.</summary>
	/// <remarks>There is no validation at this level.</remarks>
	/// <param name="amount">How much currency to spend in game.</param>
	
	protected void DoSpend(int amount)
	{
		if (Type == CurrencyType.Premium) {
			currency.PremiumSpent += amount;
			AnalyticsEvents.TelratraUpdatePremiumCurrency(currency.PremiumSpent, Balance, currency.PremiumEarned);
		} else {
			currency.BasicSpent += amount;
			AnalyticsEvents.TelratraUpdateBasicCurrency(currency.BasicSpent, Balance, currency.BasicEarned);
		}
	}
}
