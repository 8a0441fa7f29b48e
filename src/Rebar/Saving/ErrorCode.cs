namespace Rebar.Saving
{
	/// <summary>Why loading or saving a record failed.</summary>
	public enum ErrorCode
	{
		NoError,
		NoData,
		IncomprehensibleData,
		BadChecksum,
		DeserializationError,
		ValidationError,
		IncompatibleData,
		ForbiddenData,
		InvalidUser,

		/// <summary>Other names under which callers test for NoError.</summary>
		None = NoError,
		Success = NoError
	}
}
