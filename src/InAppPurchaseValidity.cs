public enum InAppPurchaseValidity
{
	Valid,
	Invalid
}
