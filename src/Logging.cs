/// <summary>
/// Holds the log level and the enabled categories that LogExtensions reads before it writes a
/// message.
/// </summary>
public static class Logging
{
    private static LogLevel _logLevel = LogLevel.ALL;

    private static int _loggingCategories = 0;

    public static LogLevel Level
    {
        get { return _logLevel; }
    }

    public static void SetLogLevel(LogLevel logLevel)
    {
        _logLevel = logLevel;
    }

    public static void SetLoggingCategories(int categories)
    {
        _loggingCategories = categories;
    }

    /// <summary>
    /// Obligatory messages pass whatever categories are set; others need one of their bits
    /// enabled.
    /// </summary>
    public static bool IsEnabled(LogLevel level, LoggingCategory category)
    {
        if (_logLevel == LogLevel.NONE || level > _logLevel)
        {
            return false;
        }

        return IsCategoryEnabled(category);
    }

    public static bool IsCategoryEnabled(LoggingCategory category)
    {
        return category == LoggingCategory.Obligatory || (_loggingCategories & (int) category) != 0;
    }
}
