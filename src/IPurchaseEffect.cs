/// <summary>
/// Contract for an effect that runs when it is handed a purchased StoreItem through Purchased.
/// </summary>
public interface IPurchaseEffect {

	void Purchased(StoreItem item);
}
