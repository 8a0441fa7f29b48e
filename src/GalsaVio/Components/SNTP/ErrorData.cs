using System;

namespace GalsaVio.Components.SNTP
{
  /// <summary>
  /// This class holds data about an error.
  /// </summary>
  public class ErrorData
  {
    #region Constructor

    /// <summary>
    /// Constructs an ErrorData instance with no error.
    /// </summary>
    internal ErrorData() { }

    /// <summary>
    /// Constructs an ErrorData instance from error text.
    /// </summary>
    /// <param name="errorText">The text for the error.</param>
    internal ErrorData(string errorText)
    {
      ErrorText = errorText;
      Error = true;
    }

    /// <summary>
    /// Constructs an ErrorData instance from an exception.
    /// </summary>
    /// <param name="exception">The exception for the error.</param>
    internal ErrorData(System.Exception exception)
    {
      // The message is copied so ErrorText is set without the caller reading the exception.
      ErrorText = exception.Message;
      Exception = exception;
      Error = true;
    }

    #endregion Constructor

    #region Properties

    /// <summary>
    /// Gets whether or not an error occurred.
    /// </summary>
    public bool Error { get; private set; }
    /// <summary>
    /// Gets the text for the error.
    /// </summary>
    public string ErrorText { get; private set; }
    /// <summary>
    /// Gets the exception the error arose from.
    /// </summary>
    public Exception Exception { get; private set; }

    #endregion Properties
  }
}
