/// <summary>
/// Classifies a game's state; Unknown, being 0, is the default value.
/// </summary>
public enum GameInfoType
{
    Unknown,
    Local,
    MyTurn,
    TheirTurn,
    Completed
}
