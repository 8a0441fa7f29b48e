/*
 * Result type extending IResult with read-only Url, TargetUrl and Ref strings, plus an Extras
 * dictionary of string keys to objects.
 */
using System.Collections.Generic;

namespace Facebook.Unity
{
    public interface IAppLinkResult : IResult
    {
        string Url
        {
            get;
        }

        string TargetUrl
        {
            get;
        }

        string Ref
        {
            get;
        }

        IDictionary<string, object> Extras
        {
            get;
        }
    }
}
