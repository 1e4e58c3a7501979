/// <summary>
/// Marker for a component whose object (and children) the swipe handler ignores.
/// </summary>
public interface ISwipeIgnore
{
}
