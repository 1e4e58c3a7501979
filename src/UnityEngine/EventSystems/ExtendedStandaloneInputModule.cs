/*
 * Extends the standalone input module with pointer-move events. After the base move handling, it
 * sends a move event to the object under the pointer, but only when the pointer actually moved
 * since the last frame.
 */
namespace UnityEngine.EventSystems {
    public class ExtendedStandaloneInputModule : StandaloneInputModule {
        private static void ExecutePointerMove(IPointerMoveHandler handler, BaseEventData eventData) {
            handler.OnPointerMove(ExecuteEvents.ValidateEventData<PointerEventData>(eventData));
        }

        /// <summary>
        /// Execute delivers the event to every IPointerMoveHandler component on this one object. It
        /// does not bubble up to the object's parents.
        /// </summary>
        protected virtual void HandlePointerMove(PointerEventData currentPointerData, GameObject gameObject) {
            if (gameObject != null && currentPointerData.IsPointerMoving()) {
                ExecuteEvents.Execute<IPointerMoveHandler>(gameObject, currentPointerData, ExecutePointerMove);
            }
        }

        protected override void ProcessMove(PointerEventData pointerEvent) {
            base.ProcessMove(pointerEvent);
            HandlePointerMove(pointerEvent, pointerEvent.pointerEnter);
        }
    }
}
