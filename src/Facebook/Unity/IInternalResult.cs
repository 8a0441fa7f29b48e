/*
 * Assembly-internal result type extending IResult with a CallbackId string, not visible to outside
 * code.
 */
namespace Facebook.Unity
{
    internal interface IInternalResult : IResult
    {
        string CallbackId
        {
            get;
        }
    }
}
