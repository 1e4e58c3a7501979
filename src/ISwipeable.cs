/// <summary>
/// Marker for a component that takes swipes: a swipe starting on its object goes to the object's
/// ISwipeReciever, even inside an area marked ISwipeIgnore.
/// </summary>
public interface ISwipeable
{
}
