using UnityEngine;

/// <summary>
/// Logging for ILoggable classes: a message is written only when Logging allows its level and
/// category, prefixed with the writer's type name.
/// </summary>
public static class LogExtensions
{
    /// <summary>
    /// Checks only the global level, not a category, so a call that passes here can still be
    /// dropped by Write.
    /// </summary>
    public static bool IsLogEnabled(this ILoggable loggable)
    {
        return Logging.Level != LogLevel.NONE;
    }

    public static bool CanLogCategory(this ILoggable loggable, LoggingCategory category)
    {
        return Logging.IsCategoryEnabled(category);
    }

    public static void Log(this ILoggable loggable, string message, LoggingCategory category = LoggingCategory.Obligatory, object context = null)
    {
        Write(loggable, LogLevel.DEBUG, message, category);
    }

    public static void LogTrace(this ILoggable loggable, string message, LoggingCategory category = LoggingCategory.Obligatory, object context = null)
    {
        Write(loggable, LogLevel.TRACE, message, category);
    }

    public static void LogInfo(this ILoggable loggable, string message, LoggingCategory category = LoggingCategory.Obligatory, object context = null)
    {
        Write(loggable, LogLevel.INFO, message, category);
    }

    public static void LogWarning(this ILoggable loggable, string message, LoggingCategory category = LoggingCategory.Obligatory, object context = null)
    {
        Write(loggable, LogLevel.WARN, message, category);
    }

    public static void LogError(this ILoggable loggable, string message, LoggingCategory category = LoggingCategory.Obligatory, object context = null)
    {
        Write(loggable, LogLevel.ERROR, message, category);
    }

    public static void LogAssert(this ILoggable loggable, string message, LoggingCategory category = LoggingCategory.Obligatory, object context = null)
    {
        Write(loggable, LogLevel.ASSERT, message, category);
    }

    private static void Write(ILoggable loggable, LogLevel level, string message, LoggingCategory category)
    {
        // Filtered before the text is built, so a disabled message costs no string concatenation.
        if (!Logging.IsEnabled(level, category))
        {
            return;
        }

        // A null writer is not an error: the line is prefixed with "null" instead.
        string text = (loggable != null ? loggable.GetType().Name : "null") + ": " + message;

        // Relies on the order of LogLevel: every level that compares at or below ERROR goes to the
        // error log, so where ASSERT lands depends on its place in the enum.
        if (level <= LogLevel.ERROR)
        {
            Debug.LogError(text);
        }
        else if (level == LogLevel.WARN)
        {
            Debug.LogWarning(text);
        }
        else
        {
            Debug.Log(text);
        }
    }
}
