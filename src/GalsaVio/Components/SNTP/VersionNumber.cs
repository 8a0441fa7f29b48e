using System;

namespace GalsaVio.Components.SNTP
{
    /// <summary>
    /// Represents the NTP/SNTP version number.
    /// </summary>
    public enum VersionNumber
    {
        /// <summary>
        /// NTP/SNTP Version 3.
        /// </summary>
        Version3 = 3,
        /// <summary>
        /// NTP/SNTP Version 4.
        /// </summary>
        Version4 = 4
    }
}
