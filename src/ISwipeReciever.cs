/// <summary>
/// ISwipeable reciever. Use for custom swipe logics in NGUI.
/// Use instead of UIPanel/UIDragScrollview
///
/// Do not implement ISwipeReciever! Use its "child" interface, ISwipeable.
/// Do not call directly ISwipeReciever methods. Use ISwipable's methods instead and pass your ISwipeReciever instance.
/// </summary>
public interface ISwipeReciever : ISwipeable
{
    /// <summary>
    /// One callback per direction, each without distance or speed. Callers reach them through
    /// ISwipeable, as the summary says.
    /// </summary>
    void OnSwipeUp();
    void OnSwipeDown();
    void OnSwipeLeft();
    void OnSwipeRight();
}
