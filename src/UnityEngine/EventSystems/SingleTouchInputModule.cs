using System;
using cyteria.bellevo.framework;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    internal class SingleTouchInputModule : TouchInputModule, ILoggable
    {
        private static readonly Vector2 _globalTheshold = new Vector2(-1, -1);
        private Vector2 _dragTheshold = _globalTheshold;

        private bool _isTileDraggingInProgress;

        private bool UseFakeInput()
        {
            return !(Input.touchSupported);
        }

        public override void Process()
        {
            if (UseFakeInput() == true)
            {
                FakeTouches();
            }
            else
            {
                ProcessTouchEvents();
            }
        }

        public void SetTileDraggingInProgress(bool value)
        {
            _isTileDraggingInProgress = value;
        }

        private void FakeTouches()
        {
            MouseState emulated_mouse_pointer = GetMousePointerEventData();
            MouseButtonEventData emulated_left_button = emulated_mouse_pointer.GetButtonState(PointerEventData.InputButton.Left).eventData;

            if (emulated_left_button.PressedThisFrame() == true)
            {
                emulated_left_button.buttonData.delta = Vector2.zero;
            }

            ProcessTouchPress(emulated_left_button.buttonData, emulated_left_button.PressedThisFrame(), emulated_left_button.ReleasedThisFrame());
            ProcessMove(emulated_left_button.buttonData);

            if (Input.GetMouseButton(0) == true)
            {
                ProcessDrag(emulated_left_button.buttonData);
            }
        }
        
        private static void ExecutePointerMove(IPointerMoveHandler handler, BaseEventData eventData)
        {
            handler.OnPointerMove(ExecuteEvents.ValidateEventData<PointerEventData>(eventData));
        }

        protected virtual void HandlePointerMove(PointerEventData currentPointerData, GameObject gameObject)
        {
            if (gameObject != null && currentPointerData.IsPointerMoving())
            {
                ExecuteEvents.Execute<IPointerMoveHandler>(gameObject, currentPointerData, ExecutePointerMove);
            }
        }

        protected override void ProcessMove(PointerEventData pointerEvent)
        {
            base.ProcessMove(pointerEvent);
            HandlePointerMove(pointerEvent, pointerEvent.pointerEnter);
        }


        private void ProcessTouchEvents()
		{
            for (Int32 i = 0; i < Input.touchCount; i++)
            {
                try
                {
                    Touch tmp_touch = Input.GetTouch(i);
                    Boolean pressed;
                    Boolean released;
                    PointerEventData pointer_event = GetTouchPointerEventData(tmp_touch, out pressed, out released);

                    switch (tmp_touch.fingerId)
                    {
                        case 0:
                            pointer_event.button = PointerEventData.InputButton.Left;
                            break;
                        case 1:
                            pointer_event.button = PointerEventData.InputButton.Right;
                            break;
                        default:
                            pointer_event.button = PointerEventData.InputButton.Middle;
                            break;
                    }

                    ProcessTouchPress(pointer_event, pressed, released);

                    if (released == false)
                    {
                        ProcessMove(pointer_event);
                        if (pointer_event.button == PointerEventData.InputButton.Left)
                        {
                            if (IsNoMoreThanOneTouch() == true)
                            {
                                ProcessDrag(pointer_event);
                            }
                            else
                            {
                                if (!_isTileDraggingInProgress)
                                {
                                    //cancel tile dragging if props dragging was initiated
                                    EndDrag(pointer_event);
                                }
                            }
                            
                        }
                    }
                    else
                    {
                        RemovePointerData(pointer_event);
                    }
                }
                catch (Exception e)
                {
#if SHOW_LOG
                    this.Log("Exception:\n" + e.ToString());
#endif
                }
            }
		}

        /// <summary>
        /// Количество точек на миллиметр.
        /// </summary>
        private Single DotsPerMM
        {
            get
            {
                return cyteria.bellevo.framework.DisplayManager.DPI / 25.4f;
            }
        }

        private Vector2 ScreenToPhisicalSize(Vector2 size)
        {
            return size / DotsPerMM;
        }

        private Single ScreenToPhisicalSize(Single size)
        {
            return size / DotsPerMM;
        }

        private Boolean TestDragAxis(Vector2 offset, Int32 axis, Single threshold)
        {
            Single pixel_size = _dragTheshold[axis];

            if (pixel_size < 0)
            {
                pixel_size = ScreenToPhisicalSize(threshold);
            }

            return (0 <= pixel_size && pixel_size <= FloatExtensions.Abs(offset[axis]));
        }

        private Boolean ShouldStartDrag(Vector2 pressPos, Vector2 currentPos, float threshold, bool useDragThreshold)
        {
            if (!useDragThreshold)
			{
                return true;
			}

            if (_globalTheshold == _dragTheshold)
            {
                return (pressPos - currentPos).sqrMagnitude >= threshold * threshold;
            }
            else
            {
                Vector2 delta = ScreenToPhisicalSize(pressPos - currentPos);
                if (TestDragAxis(delta, 0, threshold) == true || TestDragAxis(delta, 1, threshold) == true)
                {
                    return true;
                }
            }

            return false;
        }

        private bool ShouldBeginDrag(PointerEventData pointerEvent)
        {
            return !pointerEvent.dragging
                   && pointerEvent.pointerDrag != null
                   && ShouldStartDrag(pointerEvent.pressPosition, pointerEvent.position, eventSystem.pixelDragThreshold, pointerEvent.useDragThreshold);
        }

        protected override void ProcessDrag(PointerEventData pointerEvent)
        {
            if (ShouldBeginDrag(pointerEvent) == true)
            {
                ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.beginDragHandler);
                pointerEvent.dragging = true;
                ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.dragHandler);
            }

            if (pointerEvent.dragging && pointerEvent.IsPointerMoving() && pointerEvent.pointerDrag != null)
            {
                if (pointerEvent.pointerPress != pointerEvent.pointerDrag)
                {
                    ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);
                    pointerEvent.eligibleForClick = false;
                    pointerEvent.pointerPress = null;
                    pointerEvent.rawPointerPress = null;
                }

                ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.dragHandler);
            }
        }

        private void EndDrag(PointerEventData pointerEvent)
        {
            if (pointerEvent.pointerDrag != null && pointerEvent.dragging)
            {
                ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.dragHandler);
                ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.endDragHandler);
            }

            pointerEvent.dragging = false;
            pointerEvent.pointerDrag = null;
        }

        private static bool IsNoMoreThanOneTouch()
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                if (Input.GetTouch(i).fingerId > 0)
                {
                    return false;
                }
            }
            return true;
        }

        private Vector2 GetDragThreshold(Transform dragObject)
        {
            IDragThresholdSetup obj = dragObject.GetComponent<IDragThresholdSetup>();
            if (obj != null)
            {
                return obj.DragThreshold;
            }

            if (dragObject.transform.parent != null)
            {
                return GetDragThreshold(dragObject.parent);
            }

            return _globalTheshold;
        }

        private void ProcessTouchPress(PointerEventData pointerEvent, bool pressed, bool released)
        {
            var currentOverGo = pointerEvent.pointerCurrentRaycast.gameObject;

            var isDragEvent = pointerEvent.button == PointerEventData.InputButton.Left;
            var sendDragEvents = IsNoMoreThanOneTouch();
            // PointerDown notification
            if (pressed)
            {
                pointerEvent.eligibleForClick = true;
                pointerEvent.delta = Vector2.zero;
                pointerEvent.dragging = false;
                pointerEvent.useDragThreshold = true;
                pointerEvent.pressPosition = pointerEvent.position;
                pointerEvent.pointerPressRaycast = pointerEvent.pointerCurrentRaycast;

                DeselectIfSelectionChanged(currentOverGo, pointerEvent);

                if (pointerEvent.pointerEnter != currentOverGo)
                {
                    HandlePointerExitAndEnter(pointerEvent, currentOverGo);
                    pointerEvent.pointerEnter = currentOverGo;
                }

                // search for the control that will receive the press
                // if we can't find a press handler set the press
                // handler to be what would receive a click.
                var newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, pointerEvent, ExecuteEvents.pointerDownHandler);

                // didnt find a press handler... search for a click handler
                if (newPressed == null)
                    newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);

                float time = Time.unscaledTime;

                if (newPressed == pointerEvent.lastPress)
                {
                    var diffTime = time - pointerEvent.clickTime;
                    if (diffTime < 0.3f)
                        ++pointerEvent.clickCount;
                    else
                        pointerEvent.clickCount = 1;

                    pointerEvent.clickTime = time;
                }
                else
                {
                    pointerEvent.clickCount = 1;
                }

                pointerEvent.pointerPress = newPressed;
                pointerEvent.rawPointerPress = currentOverGo;

                pointerEvent.clickTime = time;

                if (isDragEvent && sendDragEvents)
                {
                    pointerEvent.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(currentOverGo);
                    if (pointerEvent.pointerDrag != null)
                    {
                        _dragTheshold = GetDragThreshold(pointerEvent.pointerDrag.transform);
                        ExecuteEvents.Execute(pointerEvent.pointerDrag, pointerEvent, ExecuteEvents.initializePotentialDrag);
                    }

                }
            }

            // PointerUp notification
            if (released)
            {
                ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerUpHandler);

                // see if we mouse up on the same element that we clicked on...
                var pointerUpHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);

                // PointerClick and Drop events
                if (pointerEvent.pointerPress == pointerUpHandler && pointerEvent.eligibleForClick)
                {
                    ExecuteEvents.Execute(pointerEvent.pointerPress, pointerEvent, ExecuteEvents.pointerClickHandler);
                }
                else if (pointerEvent.pointerDrag != null && isDragEvent)
                {
                    ExecuteEvents.ExecuteHierarchy(currentOverGo, pointerEvent, ExecuteEvents.dropHandler);
                }

                pointerEvent.eligibleForClick = false;
                pointerEvent.pointerPress = null;
                pointerEvent.rawPointerPress = null;

                if (isDragEvent == true)
                {
                    EndDrag(pointerEvent);

                    _dragTheshold = _globalTheshold;
                }

                // send exit events as we need to simulate this on touch up on touch device
                ExecuteEvents.ExecuteHierarchy(pointerEvent.pointerEnter, pointerEvent, ExecuteEvents.pointerExitHandler);
                pointerEvent.pointerEnter = null;
            }
        }

        public void CancelDrag()
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch tmp_touch = Input.GetTouch(i);
                Boolean pressed;
                Boolean released;
                PointerEventData pointer_event = GetTouchPointerEventData(tmp_touch, out pressed, out released);

                bool isDragEvent = pointer_event.button == PointerEventData.InputButton.Left;

                if (isDragEvent == true)
                {
                    EndDrag(pointer_event);
                }
            }
        }

    }
}
