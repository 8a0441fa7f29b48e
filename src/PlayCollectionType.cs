/// <summary>
/// Two ordering modes for a play collection; Sequential is zero and so the default.
/// </summary>
public enum PlayCollectionType {
	Sequential,
	RandomOrder,
}
