namespace Rebar.Saving
{
	/// <summary>
	/// Why an identity provider operation failed. The native error codes 1 to 7 map to these values
	/// (IdentityProvider.GetErrorFromErrorCode); 0 means no error.
	/// </summary>
	public enum IdentityProviderError
	{
		ConfigurationError = 1,
		UserCanceled,
		NetworkError,
		UsageError,
		InternalError,
		AuthenticationError,
		InvalidStateError
	}
}
