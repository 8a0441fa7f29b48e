/*
 * Offers buttons that throw an uncaught Exception, throw an uncaught private subclass, log an
 * exception that is never thrown, and cause a null dereference. They are used to exercise
 * exception and crash reporting.
 */
using System;
using System.Threading;

public class DesignConsoleHockeyAppScreen : DesignConsoleScreen
{
    public DesignConsoleHockeyAppScreen() : base("HockeyApp")
    {
        this.AddButton("Throw uncaught exception", this.ThrowException);
        this.AddButton("Throw uncaught exception subclass", this.ThrowExceptionSubclass);
        this.AddButton("Log Exception", this.LogException);

        this.AddButton("Null Reference", this.NullReference);
    }

    private void ThrowException()
    {
        // Throwing on a new thread lets the exception escape the button click handler uncaught.
        new Thread(() =>
        {
            throw new Exception("Test Exception For HockeyApp");
        }).Start();
    }

    private void ThrowExceptionSubclass()
    {
        new Thread(() =>
        {
            throw new ExceptionSubclass("Test Throwing Exception Subclass For HockeyApp");
        }).Start();
    }

    private void LogException()
    {
        UnityEngine.Debug.LogException(new ExceptionSubclass("This exception was never actually thrown."));
    }

    private void NullReference()
    {
        new Thread(() =>
        {
            // With the default GetRandomNumber returning 4, obj is null, so the next line throws a
            // NullReferenceException. An override returning 1 would make obj non-null and avoid
            // it.
            var obj = GetRandomNumber() == 1 ? new object() : null;
            obj.Equals(obj);
        }).Start();
    }

    /// <summary>
    /// Just a method to allow overriding for testing
    /// </summary>
    /// <returns>A random number, guaranteed to be greater than 1 (which would cause the NullReferenceException)</returns>
    protected virtual int GetRandomNumber()
    {
        return 4;
    }

    /// <summary>
    /// Adds nothing beyond passing the message to Exception; it serves only as a separate exception
    /// type.
    /// </summary>
    private class ExceptionSubclass : Exception
    {
        public ExceptionSubclass(string message) : base(message)
        {
        }
    }
}
