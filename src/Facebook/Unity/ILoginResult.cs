/*
 * Result type extending IResult with a read-only AccessToken, the same shape as
 * IAccessTokenRefreshResult.
 */
namespace Facebook.Unity
{
    public interface ILoginResult : IResult
    {
        AccessToken AccessToken
        {
            get;
        }
    }
}
