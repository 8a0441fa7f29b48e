/*
 * Result type extending IResult with a read-only PostId string.
 */
namespace Facebook.Unity
{
    public interface IShareResult : IResult
    {
        string PostId
        {
            get;
        }
    }
}
