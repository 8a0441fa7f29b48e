/*
 * Result type extending IResult with a read-only GroupId string.
 */
namespace Facebook.Unity
{
    public interface IGroupCreateResult : IResult
    {
        string GroupId
        {
            get;
        }        
    }
}
