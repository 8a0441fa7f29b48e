/*
 * Holds an analytics event's ID, name and parallel arrays of parameter names and types. Values are
 * set only by the constructor, and the arrays are stored by reference, so the properties return
 * the caller's own arrays.
 */
using System;

namespace Rebar.Analytics
{
    public class EventMetadata
    {
        public const string StringType = "String";
        public const string LongType = "long";
        public const string IntType = "int";

        public EventMetadata(long id, string name, string[] names, string[] types)
        {
            EventID = id;
            EventName = name;
            ParameterNames = names;
            ParameterTypes = types;
        }

        public long EventID { get; private set; }

        public string EventName { get; private set; }

        public string[] ParameterNames { get; private set; }

        public string[] ParameterTypes { get; private set; }
    }
}
