/// <summary>
/// Speed thresholds of a match, compared by number with Network.Speed.
/// </summary>
public enum MatchSpeed
{
    /// <summary>Two days a move (speedFast) or faster.</summary>
    speed2d = (int)Network.Speed.speedFast,
    /// <summary>Timed matches (speedTimerFast) and faster.</summary>
    Rapid = (int)Network.Speed.speedTimerFast,
}
