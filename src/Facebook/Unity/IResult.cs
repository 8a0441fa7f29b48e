/*
 * Base result contract that every result interface in this namespace shown here extends: error
 * text, a string-to-object dictionary, the raw result string and a cancelled flag.
 */
using System.Collections.Generic;

namespace Facebook.Unity
{
    public interface IResult
    {
        string Error
        {
            get;
        }

        IDictionary<string, object> ResultDictionary
        {
            get;
        }

        string RawResult
        {
            get;
        }

        bool Cancelled
        {
            get;
        }
    }
}
