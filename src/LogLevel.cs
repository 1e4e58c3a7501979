/// <summary>
/// The available logging level of which the BELLEVODebug font uses to decide which log messages to show.
/// </summary>
public enum LogLevel
{
    /// <summary>
    /// Do not show any messages.
    /// </summary>
    NONE = -1,

    /// <summary>
    /// Output immediately in && out
    /// </summary>
    OUTPUT,

    /// <summary>
    /// Log errors that were the cause of exceptions
    /// </summary>
    EXCEPTION,

    /// <summary>
    /// (Logging_ONLY) Log Assert logs
    /// </summary>
    ASSERT,

    /// <summary>
    /// Show only messages that have the LogLevel.ERROR setting.
    /// </summary>
    ERROR,

    /// <summary>
    /// Show all messages that have the LogLevel.WARN setting or higher, which includes messages that have the LogLevel.ERROR setting.
    /// </summary>
    WARN,

    /// <summary>
    /// Show all messages that have the LogLevel.INFO setting or higher, which includes messages that have the LogLevel.ERROR or LogLevel.WARN settings.
    /// </summary>
    INFO,

    /// <summary>
    /// Show all messages that have the LogLevel.DEBUG setting or higher, which includes messages that have the LogLevel.ERROR, LogLevel.WARN or LogLevel.INFO settings.
    /// </summary>
    DEBUG,

    /// <summary>
    /// Show all messages that have the LogLevel.TRACE setting or higher, which includes messages that have the LogLevel.ERROR, LogLevel.WARN, LogLevel.INFO or LogLevel.DEBUG settings.
    /// </summary>
    TRACE,

    /// <summary>
    /// Show all messages, generally only used in testing environments.
    /// </summary>
    ALL = 99,
}
