/*
 * An exception class that also acts as a logger. The logger constructor feeds the Error, Info and
 * Debug methods, which write timestamped lines to System.Diagnostics.Trace and, except Debug, to
 * log4net. The status-code constructor makes a throwable HttpError exception instead.
 */
using System.Diagnostics;
using log4net;

namespace jalnorel;

#region ExceptionHandling

public class WindowMessage : ApplicationException
{
    #region ExceptionType enum

    public enum ExceptionType
    {
        /// <summary>
        ///     A configuration error.
        /// </summary>
        ConfigurationError,

        /// <summary>
        ///     invalid argument.
        /// </summary>
        InvalidArgument,

        /// <summary>
        ///     A security error.
        /// </summary>
        SecurityError,

        /// <summary>
        ///     A deserialisation error.
        /// </summary>
        XMLDeserialisation,

        /// <summary>
        ///     A session is not connected.
        /// </summary>
        NotConnected,

        /// <summary>
        ///     A session is already connected.
        /// </summary>
        AlreadyConnected,

        /// <summary>
        ///     Error with a web service.
        /// </summary>
        HttpError
    }

    #endregion

    public System.Net.HttpStatusCode Code;
    private readonly ExceptionType _exceptionType;

    /// <summary>
    /// Default logger, used when the HTTP-status constructor builds the instance.
    /// </summary>
    private readonly ILog _log = LogManager.GetLogger(typeof(WindowMessage));

    public WindowMessage(ILog log)
    {
        // Replaces the initializer's logger; _exceptionType is left at its zero value,
        // ConfigurationError.
        _log = log;
    }

    public WindowMessage(string message, System.Net.HttpStatusCode code) : base(message)
    {
        Code = code;
        // Fixed so catch blocks can tell HTTP failures apart via TypeOfException.
        _exceptionType = ExceptionType.HttpError;
    }

    public void Error(string message)
    {
        TraceLine(message ?? "");
        _log.Error(message ?? "");
    }

    public void Info(string message)
    {
        TraceLine("(INFO) " + message);
        _log.Info(message ?? "");
    }

    public void Debug(string message)
    {
        // Goes only to Trace; nothing reaches log4net.
        TraceLine("(DEBUG) " + message);
    }

    public void Error(string pMessage, ApplicationException pInner)
    {
        TraceLine($"(ERROR) {pMessage} {pInner}");
        _log.Error($"{pMessage} {pInner}");
    }

    public void Error(string pMessage, Exception ex)
    {
        TraceLine($"(ERROR) {pMessage} {ex.Message} {ex.StackTrace}");
        _log.Error($"{pMessage} {ex.Message} {ex.StackTrace}");
    }

    public static void TraceLine(string msg)
    {
        // Prefixes local time, e.g. "(INFO) x" becomes the current DateTime text, a space, then
        // "(INFO) x".
        msg = DateTime.Now + " " + msg;
        Trace.WriteLine(msg);
    }

    public ExceptionType TypeOfException => _exceptionType;
}

#endregion
