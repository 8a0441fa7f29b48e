/// <summary>
/// Inventory IDs under which purchased currency is counted in the transaction data
/// (MergedTransactionData.GetInventory).
/// </summary>
public static class CoinType
{
	public const int PremiumCurrency = -1;
	public const int BasicCurrency = -2;
}
