using System;

namespace GalsaVio.Components.SNTP
{
  /// <summary>
  /// These are the event arguments passed when a SNTP query server completes.
  /// </summary>
  public class QueryServerCompletedEventArgs : EventArgs
  {
    #region Constructor

    /// <summary>
    /// Creates a new instance of the QueryServerCompletedEventArgs class.
    /// </summary>
    internal QueryServerCompletedEventArgs()
    {
      // Starts with an empty ErrorData so readers never meet a null ErrorData.
      this.ErrorData = new ErrorData();
    }

    #endregion Constructor

    #region Properties

    /// <summary>
    /// Gets the data received from the server.
    /// </summary>
    public SNTPData Data { get; internal set; }
    /// <summary>
    /// Gets information about any errors that occurred.
    /// </summary>
    public ErrorData ErrorData { get; internal set; }
    /// <summary>
    /// Gets whether or not the operation succeeded.
    /// </summary>
    public bool Succeeded { get; internal set; }
    /// <summary>
    /// Gets the number of servers that have been tried unsuccessfully.
    /// </summary>
    public int FailureCount { get; internal set; }
    /// <summary>
    /// Gets or sets whether or not the remote server queried should be skipped next time it is its turn.
    /// </summary>
    public bool SkipServer { get; set; }

    #endregion Properties
  }
}
