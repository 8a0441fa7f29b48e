namespace Rebar.Analytics {
	/// <summary>
	/// Kind of a batch summary. The stored and sent IDs come from BatchTypeExtensions, not from
	/// these values. A normal batch is the one that holds actions: while it is open it is the
	/// current batch, and when sent it carries the session data.
	/// </summary>
	public enum BatchType {
		Unknown,
		Normal,
		Dropped,
		Error,
		NotYetSent,
		Current = Normal,
		Session = Normal
	}
}
