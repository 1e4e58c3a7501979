/*
 * Swipe target that relays each of the four swipe directions to a public UnityEvent. Being both
 * ISwipeable and ISwipeReciever, it is what the swipe handler locates and calls.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Widgets
{
    public class SwipeReceiver : UIBehaviour, ISwipeReciever, ISwipeable
    {
        public UnityEvent SwipeUp;
        public UnityEvent SwipeDown;
        public UnityEvent SwipeRight;
        public UnityEvent SwipeLeft;

        public void OnSwipeUp()
        {
            SwipeUp.Invoke();
        }

        public void OnSwipeDown()
        {
            SwipeDown.Invoke();
        }

        public void OnSwipeLeft()
        {
            SwipeLeft.Invoke();
        }

        public void OnSwipeRight()
        {
            SwipeRight.Invoke();
        }
    }
}
