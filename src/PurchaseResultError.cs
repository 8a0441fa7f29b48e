/*
 * Handles a purchase that failed for lack of currency by queuing the basic or premium "not enough"
 * dialog and reacting once the player answers. Yes opens the HUD's add-currency flow for Source
 * and hands it returnToPointOfPurchase; Cancel on a premium shortage loads a reward video instead.
 * The success callback is ignored, and onFailure runs straight after the dialog is queued, before
 * any answer.
 */
using System;

/// A subclass of PurchaseResult to implement error results when transactions fail. 
/// The HandlePurchaseResult() method declared in the parent class is overridden to 
/// provide functionality specific to error results.
public class PurchaseResultError : PurchaseResult
{
    public readonly CurrencyType Type;
    public readonly int Shortage;
    public readonly string Source;

    public PurchaseResultError(CurrencyType type, int shortage, string source)
    {
        Type = type;
        Shortage = shortage;
        Source = source;
    }

    /// Overridden HandlePurchaseResult() method for error results.
    public override void HandlePurchaseResult(SaveGame game,
                                              System.Action ignore = null,
                                              System.Action onFailure = null,
                                              System.Func<bool> returnToPointOfPurchase =
                                              null)
    {
        string messageName = (Type == CurrencyType.Basic ?
                              "NotEnoughDialogBasic": "NotEnoughDialogPremium");

        // The delegate runs later, when the dialog closes, so the code below it runs first.
        MessageQueue.GameMessages.QueueMessage(
            new ScenePrefabDialogMessage(messageName, null, false),
            delegate (MessageQueue.MessageResult r) {
                if (r.Result == Dialog.Result.Yes) {
                    if (Type == CurrencyType.Basic) {
                        Hud.ActiveHud.AddBasicCurrency(Source);
                    }
                    else {
                        Hud.ActiveHud.AddPremiumCurrency(Source);
                    }
                    // Stored on the HUD as StoreCloseOverride for use when the store closes.
                    Hud.ActiveHud.StoreCloseOverride = returnToPointOfPurchase;
                }
                else if (r.Result == Dialog.Result.Cancel &&
                         Type == CurrencyType.Premium) {
                    TapjoyDirectPlayVideo(game);
                }
            });

        // Runs without waiting for the dialog result.
        if (onFailure != null) {
            onFailure();
        }
    }

    void TapjoyDirectPlayVideo(SaveGame saveGame)
    {
        // Built with the save game and the "shopVideo" name; no reference is kept.
        new IncentivizedVideoLoader(saveGame, "shopVideo");
    }
}
