/*
 * Marks an object and its non-swipeable descendants as invisible to swipe targeting.
 */
using UnityEngine.EventSystems;

namespace Widgets
{
    public class SwipeIgnore : UIBehaviour, ISwipeIgnore
    {
    }
}
