/// <summary>
/// Three-way purchase check outcome; Valid is zero, so an unset value reads as Valid.
/// </summary>
public enum InAppPurchaseValidity
{
	Valid,
	Invalid,
	NoProductLoaded
}
