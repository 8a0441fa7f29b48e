namespace GalsaVio.Components.SNTP
{
    /// <summary>
    /// Indicates whether a leap second should be inserted or deleted at the end of the present month.
    /// </summary>
    public enum LeapIndicator
    {
        /// <summary>
        /// No warning.
        /// </summary>
        NoWarning,
        /// <summary>
        /// Last minute has 61 seconds.
        /// </summary>
        LastMinute61Seconds,
        /// <summary>
        /// Last minute has 59 seconds.
        /// </summary>
        LastMinute59Seconds,
        /// <summary>
        /// The leap indicator is not synchronised; this value indicates an alarm condition.
        /// </summary>
        Alarm
    }
}
