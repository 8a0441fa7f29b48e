/// <summary>IDs of the ephemeral inventory items that the game looks up by purpose.</summary>
public static class EphemeralInventoryType
{
	/// <summary>While active, play goes on without using stamina.</summary>
	public const int ActiveEnergy = EphemeralInventoryItem.InfiniteStaminaID;
}
