/*
 * Thrown for segment misuse or when a segment exceeds its length limit.
 */
using System;

namespace Rebar.Util
{
    public class SegmentException : Exception
    {
        public SegmentException(String message) : base(message)
        {}
    }
}
