/// <summary>Inventory IDs of the save's purchased goods.</summary>
public static class TelratraSaveManagerInventory
{
	public static class InventoryId
	{
		public const int Premium = CoinType.PremiumCurrency;
		public const int Basic = CoinType.BasicCurrency;
	}
}
