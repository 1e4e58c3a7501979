/// <summary>
/// Marks a class whose messages go through LogExtensions, so they are filtered by the level and
/// categories that Logging holds.
/// </summary>
public interface ILoggable
{
}
