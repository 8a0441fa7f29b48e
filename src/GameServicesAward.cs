/// <summary>
/// Immutable description of one reward: AwardID is used only for inventory types, AwardAmount may
/// be negative for item removal.
/// </summary>
public class GameServicesAward
{

    public readonly GameServicesAwardType AwardType;
    public readonly int AwardID; // Identifies an inventory item
    public readonly int AwardAmount;

    public GameServicesAward(GameServicesAwardType awardType, int awardID, int awardAmount)
    {
        this.AwardType = awardType;
        this.AwardID = awardID;
        this.AwardAmount = awardAmount;
    }

    /// <summary>
    /// Applies the award to the saveGame given the award. The saveGame should be the non-current game.
    /// </summary>
    /// <param name="saveGame">The save game.</param>
    /// <param name="source">The source of the award.</param>
    public void ApplyAward(SaveGame saveGame, GameServicesAwardSource source)
    {
        // Unlisted award types apply nothing.
        switch(this.AwardType)
        {
            case GameServicesAwardType.BasicCurrency:
                saveGame.Currency.Basic.AwardInGame(this.AwardAmount);
                break;
            case GameServicesAwardType.PremiumCurrency:
                saveGame.Currency.Premium.AwardInGame(this.AwardAmount);
                break;
            case GameServicesAwardType.Stick:
            case GameServicesAwardType.Puck:
            case GameServicesAwardType.Stamina:
                // The source enum is cast to int and passed as the analytics action ID, so its
                // values must line up with the PrizeSource constants.
                saveGame.Inventory.AwardInGame(this.AwardID, this.AwardAmount, 0, (int)source);
                break;
        }
    }
}
