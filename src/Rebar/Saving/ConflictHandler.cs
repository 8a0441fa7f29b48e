namespace Rebar.Saving
{
	/// <summary>
	/// Called by a backing when its local and remote records differ; the key names the remote side
	/// (for example "sync:" plus the remote sync count). The result says which record to keep.
	/// </summary>
	public delegate ConflictResolution ConflictHandler(string localRecord, string remoteRecord, string conflictKey);
}
