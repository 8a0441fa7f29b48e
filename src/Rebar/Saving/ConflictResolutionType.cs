namespace Rebar.Saving
{
	/// <summary>How a conflict between local and remote data is resolved.</summary>
	public enum ConflictResolutionType
	{
		/// <summary>The conflict is not resolved and the sync is canceled.</summary>
		Cancel,
		/// <summary>The local data is kept.</summary>
		Local,
		/// <summary>The remote data is kept.</summary>
		Remote,
		/// <summary>ConflictResolution.NewData replaces both.</summary>
		NewData
	}
}
