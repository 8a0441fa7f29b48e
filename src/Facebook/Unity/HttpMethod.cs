/*
 * HTTP verbs GET, POST and DELETE; GET is zero and so the default.
 */
namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE,
    }
}
