/*
 * Edits the basic and premium currency balances of a save game in the debug console. The
 * constructor seeds two pending slider values from the current balances. OnGUI then redraws every
 * frame, showing the earned, purchased, spent and merged counts and letting the sliders change the
 * pending values. Nothing is written until Set Balances, which turns each difference into an
 * increase of the spent or earned total.
 */
using UnityEngine;

public class DesignConsoleBrowseCurrencyDataScreen : DesignConsoleScreen
{
    /// <summary>
    /// Pending slider value, kept across frames and not yet applied.
    /// </summary>
    private int basic;
    private int premium;
    private SaveGame SaveGame;

    public DesignConsoleBrowseCurrencyDataScreen(SaveGame saveGame) : base("Currency Data")
    {
        this.SaveGame = saveGame;
        this.basic = saveGame.Currency.Basic.Balance;
        this.premium = saveGame.Currency.Premium.Balance;
    }

    public override void OnGUI(DesignConsoleDisplayer displayer)
    {
        CurrencyData currency = this.SaveGame.GameData.Currency;

        DesignConsoleTextControl.DisplayOnce("Basic Earned", currency.BasicEarned.ToString());
        DesignConsoleTextControl.DisplayOnce("Basic Purchased", this.SaveGame.Transactions.GetInventory(TelratraSaveManagerInventory.InventoryId.Basic).ToString());
        DesignConsoleTextControl.DisplayOnce("Basic Spent", currency.BasicSpent.ToString());
        DesignConsoleTextControl.DisplayOnce("Premium Earned", currency.PremiumEarned.ToString());
        DesignConsoleTextControl.DisplayOnce("Premium Purchased", this.SaveGame.Transactions.GetInventory(TelratraSaveManagerInventory.InventoryId.Premium).ToString());
        DesignConsoleTextControl.DisplayOnce("Tapjoy Premium", this.SaveGame.Transactions.GetTapjoyMergedCurrency().ToString());
        DesignConsoleTextControl.DisplayOnce("Premium Spent", currency.PremiumSpent.ToString());

        // The slider range follows the live balance, and is never below 10000 for basic or 1000
        // for premium.
        int basicMax = Mathf.Max(GetMax((int)this.SaveGame.Currency.Basic.Balance), 10000);
        this.basic = (int)DesignConsoleSliderControl.DisplayOnce("Basic Balance", 0,
            basicMax, this.basic, DesignConsoleSliderControl.IntDisplayer);

        int premiumMax = Mathf.Max(GetMax((int)this.SaveGame.Currency.Premium.Balance), 1000);
        this.premium = (int)DesignConsoleSliderControl.DisplayOnce("Premium Balance", 0,
            premiumMax, this.premium, DesignConsoleSliderControl.IntDisplayer);

        if (DesignConsoleButtonControl.DisplayOnce("Set Balances"))
        {
            // Set the values directly because SaveGame.Currency has a minimum of 0.
            if (this.basic < (int)this.SaveGame.Currency.Basic.Balance)
            {
                // Example: with a balance of 250, a slider value of 100 adds 150 to BasicSpent; a
                // value of 400 adds 150 to BasicEarned instead, and equal values add zero.
                currency.BasicSpent += (int)this.SaveGame.Currency.Basic.Balance - this.basic;
            }
            else
            {
                currency.BasicEarned += this.basic - (int)this.SaveGame.Currency.Basic.Balance;
            }

            if (this.premium < (int)this.SaveGame.Currency.Premium.Balance)
            {
                currency.PremiumSpent += (int)this.SaveGame.Currency.Premium.Balance - this.premium;
            }
            else
            {
                currency.PremiumEarned += this.premium - (int)this.SaveGame.Currency.Premium.Balance;
            }
        }

        base.OnGUI(displayer);
    }

    /// <summary>
    /// Returns the power of ten one digit above value, or 10 for zero and negatives: 250 gives
    /// floor(log10 250) = 2, so 10^3 = 1000; 1000 gives 10000.
    /// </summary>
    private int GetMax(int value)
    {
        if (value <= 0)
        {
            return 10;
        }
        return (int)Mathf.Pow(10, Mathf.Floor(Mathf.Log10(value)) + 1);
    }
}
