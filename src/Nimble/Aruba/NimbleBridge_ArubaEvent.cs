/*
 * Wraps native event objects from the NimbleCInterface library in managed SafeHandle types and
 * routes native notifications to managed delegates. Each event kind follows one pattern. A static
 * method that native code can call receives an event pointer and a callback-data pointer. It wraps
 * the event pointer in that kind's SafeHandle subclass and recovers the delegate stored under the
 * data pointer from NimbleBridge_CallbackHelper. It then hands a call to that delegate to the
 * helper's RunOnMainThread. Each wrapper owns its native event and frees it through the matching
 * _Dispose export, and its getters pass the wrapper itself to native code, so the event must still
 * be open when they run.
 */
using System;
using System.Runtime.InteropServices;

namespace Nimble.Aruba
{

    /// <summary>
    /// Container for the per-event types; it holds no instance state, only static native entry
    /// points, delegate types and nested handle classes.
    /// </summary>
    public class NimbleBridge_ArubaEvent
    {

        /// <summary>
        /// Called only from ArubaErrorEvent.ReleaseHandle, which SafeHandle runs at most once per
        /// wrapper and not at all for an invalid handle.
        /// </summary>
        [DllImport("NimbleCInterface")]
        private static extern void NimbleBridge_ArubaErrorEvent_Dispose(IntPtr wrapper);

        /// <summary>
        /// Passing the SafeHandle subclass makes the marshaller hand over the raw pointer and keep
        /// the handle referenced for the duration of the call, so a concurrent Dispose cannot free
        /// the event mid-call.
        /// </summary>
        [DllImport("NimbleCInterface")]
        private static extern NimbleBridge_Error NimbleBridge_ArubaErrorEvent_getError(ArubaErrorEvent wrapper);

        [DllImport("NimbleCInterface")]
        private static extern string NimbleBridge_ArubaErrorEvent_getReason(ArubaErrorEvent wrapper);

        /// <summary>
        /// Public signature that user code supplies; it receives the wrapped event, never the raw
        /// pointer.
        /// </summary>
        public delegate void ArubaErrorEventCallback(ArubaErrorEvent errorEvent);

        /// <summary>
        /// Native-facing shape: the first pointer is the native event, the second is the opaque key
        /// that the helper maps back to the registered ArubaErrorEventCallback.
        /// </summary>
        internal delegate void BridgeErrorEventCallback(IntPtr eventPtr, IntPtr callbackDataPtr);

        /// <summary>
        /// The attribute lets ahead-of-time compiled runtimes such as Unity's IL2CPP expose this
        /// static method as a native function pointer, so it must stay static and keep the
        /// BridgeErrorEventCallback signature.
        /// </summary>
        [MonoPInvokeCallback(typeof(BridgeErrorEventCallback))]
        internal static void OnErrorEventCallback(IntPtr eventPtr, IntPtr callbackDataPtr)
        {
            NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
            // The wrapper takes ownership of the pointer at once, so the native event is released
            // when user code disposes it or when the finalizer runs, even if the callback ignores
            // it.
            ArubaErrorEvent theEvent = new ArubaErrorEvent(eventPtr);
            // The explicit cast requires the object stored under callbackDataPtr to be an
            // ArubaErrorEventCallback; any other type throws InvalidCastException here, on the
            // native callback's thread.
            ArubaErrorEventCallback callback = (ArubaErrorEventCallback)helper.GetData(callbackDataPtr);
            // The delegate is not invoked inline; the lambda captures both the event and the
            // delegate, which keeps the wrapper reachable until RunOnMainThread runs it.
            helper.RunOnMainThread(() => { callback(theEvent); });
        }

        /// <summary>
        /// Owns one native error event; base(IntPtr.Zero, true) makes zero the invalid value and
        /// makes this wrapper responsible for releasing the pointer.
        /// </summary>
        public class ArubaErrorEvent : SafeHandle
        {
            /// <summary>
            /// Only the bridge constructs these, from pointers native code hands over; a zero
            /// pointer yields a wrapper that reports IsInvalid and is never passed to the native
            /// dispose.
            /// </summary>
            internal ArubaErrorEvent(IntPtr handle) : base(IntPtr.Zero, true)
            {
                SetHandle(handle);
            }

            public override bool IsInvalid
            {
                // Both a zero pointer and an already closed wrapper count as invalid, and
                // SafeHandle skips ReleaseHandle for an invalid handle.
                get { return IsClosed || handle == IntPtr.Zero; }
            }

            /// <summary>
            /// The raw handle is passed, since the closed wrapper can't be marshalled.
            /// Returning true tells the runtime that the release succeeded.
            /// </summary>
            protected override bool ReleaseHandle()
            {
                NimbleBridge_ArubaErrorEvent_Dispose(handle);
                return true;
            }

            /// <summary>
            /// Must be called before the event is disposed; passing a closed SafeHandle to a
            /// P/Invoke throws ObjectDisposedException in the marshaller before native code is
            /// reached.
            /// </summary>
            public NimbleBridge_Error getError()
            {
                return NimbleBridge_ArubaErrorEvent_getError(this);
            }

            /// <summary>
            /// Same open-handle requirement as getError.
            /// </summary>
            public string getReason()
            {
                return NimbleBridge_ArubaErrorEvent_getReason(this);
            }

        }

        /// <summary>
        /// Load-complete events use the same wrap, look-up and dispatch steps as the error events;
        /// only the native exports and the accessor differ.
        /// </summary>
        [DllImport("NimbleCInterface")]
        private static extern void NimbleBridge_ArubaLoadCompleteEvent_Dispose(IntPtr wrapper);

        /// <summary>
        /// Returns a NimbleBridge_ArubaResponse by value, laid out as that type defines.
        /// </summary>
        [DllImport("NimbleCInterface")]
        private static extern NimbleBridge_ArubaResponse NimbleBridge_ArubaLoadCompleteEvent_getResponse(ArubaLoadCompleteEvent wrapper);

        public delegate void ArubaLoadCompleteEventCallback(ArubaLoadCompleteEvent loadCompleteEvent);

        internal delegate void BridgeLoadCompleteEventCallback(IntPtr eventPtr, IntPtr callbackDataPtr);

        /// <summary>
        /// Same static-signature requirement as OnErrorEventCallback, here matched to
        /// BridgeLoadCompleteEventCallback.
        /// </summary>
        [MonoPInvokeCallback(typeof(BridgeLoadCompleteEventCallback))]
        internal static void OnLoadCompleteEventCallback(IntPtr eventPtr, IntPtr callbackDataPtr)
        {
            NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
            ArubaLoadCompleteEvent theEvent = new ArubaLoadCompleteEvent(eventPtr);
            // The stored object must be an ArubaLoadCompleteEventCallback, or the cast throws.
            ArubaLoadCompleteEventCallback callback = (ArubaLoadCompleteEventCallback)helper.GetData(callbackDataPtr);
            helper.RunOnMainThread(() => { callback(theEvent); });
        }

        /// <summary>
        /// Handle owner for a load-complete event, released through
        /// NimbleBridge_ArubaLoadCompleteEvent_Dispose.
        /// </summary>
        public class ArubaLoadCompleteEvent : SafeHandle
        {
            internal ArubaLoadCompleteEvent(IntPtr handle) : base(IntPtr.Zero, true)
            {
                SetHandle(handle);
            }

            public override bool IsInvalid
            {
                get { return IsClosed || handle == IntPtr.Zero; }
            }

            protected override bool ReleaseHandle()
            {
                NimbleBridge_ArubaLoadCompleteEvent_Dispose(handle);
                return true;
            }

            /// <summary>
            /// Must run while the event is open; the handle stays referenced during the native
            /// read.
            /// </summary>
            public NimbleBridge_ArubaResponse getResponse()
            {
                return NimbleBridge_ArubaLoadCompleteEvent_getResponse(this);
            }

        }

        [DllImport("NimbleCInterface")]
        private static extern void NimbleBridge_ArubaMessageReadyEvent_Dispose(IntPtr wrapper);

        /// <summary>
        /// Because the return type is a SafeHandle subclass, the marshaller builds a new
        /// NimbleBridge_ArubaMessage around the returned pointer through that class's parameterless
        /// constructor.
        /// </summary>
        [DllImport("NimbleCInterface")]
        private static extern NimbleBridge_ArubaMessage NimbleBridge_ArubaMessageReadyEvent_getMessage(ArubaMessageReadyEvent wrapper);

        public delegate void ArubaMessageReadyEventCallback(ArubaMessageReadyEvent messageReadyEvent);

        internal delegate void BridgeMessageReadyEventCallback(IntPtr eventPtr, IntPtr callbackDataPtr);

        /// <summary>
        /// Same dispatch pattern; the delegate stored under callbackDataPtr must be an
        /// ArubaMessageReadyEventCallback.
        /// </summary>
        [MonoPInvokeCallback(typeof(BridgeMessageReadyEventCallback))]
        internal static void OnMessageReadyEventCallback(IntPtr eventPtr, IntPtr callbackDataPtr)
        {
            NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
            ArubaMessageReadyEvent theEvent = new ArubaMessageReadyEvent(eventPtr);
            ArubaMessageReadyEventCallback callback = (ArubaMessageReadyEventCallback)helper.GetData(callbackDataPtr);
            // The event, not the message, is captured; the message is fetched only when user code
            // calls getMessage.
            helper.RunOnMainThread(() => { callback(theEvent); });
        }

        /// <summary>
        /// Handle owner for a message-ready event; its single accessor yields a separately wrapped
        /// message.
        /// </summary>
        public class ArubaMessageReadyEvent : SafeHandle
        {
            internal ArubaMessageReadyEvent(IntPtr handle) : base(IntPtr.Zero, true)
            {
                SetHandle(handle);
            }

            public override bool IsInvalid
            {
                get { return IsClosed || handle == IntPtr.Zero; }
            }

            protected override bool ReleaseHandle()
            {
                NimbleBridge_ArubaMessageReadyEvent_Dispose(handle);
                return true;
            }

            /// <summary>
            /// Each call returns a new NimbleBridge_ArubaMessage wrapper with its own managed
            /// lifetime, separate from this event's handle.
            /// </summary>
            public NimbleBridge_ArubaMessage getMessage()
            {
                return NimbleBridge_ArubaMessageReadyEvent_getMessage(this);
            }

        }

        [DllImport("NimbleCInterface")]
        private static extern void NimbleBridge_ArubaMultipleMessagesEvent_Dispose(IntPtr wrapper);

        /// <summary>
        /// Returns the array descriptor by value: a Size count and a Messages pointer.
        /// </summary>
        [DllImport("NimbleCInterface")]
        private static extern NimbleBridge_ArubaMessageArray NimbleBridge_ArubaMultipleMessagesEvent_getMessages(ArubaMultipleMessagesEvent wrapper);

        public delegate void ArubaMultipleMessagesEventCallback(ArubaMultipleMessagesEvent multipleMessagesEvent);

        internal delegate void BridgeMultipleMessagesEventCallback(IntPtr eventPtr, IntPtr callbackDataPtr);

        [MonoPInvokeCallback(typeof(BridgeMultipleMessagesEventCallback))]
        internal static void OnMultipleMessagesEventCallback(IntPtr eventPtr, IntPtr callbackDataPtr)
        {
            NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
            ArubaMultipleMessagesEvent theEvent = new ArubaMultipleMessagesEvent(eventPtr);
            ArubaMultipleMessagesEventCallback callback = (ArubaMultipleMessagesEventCallback)helper.GetData(callbackDataPtr);
            // Same main-thread hand-off; the event stays alive through the captured lambda.
            helper.RunOnMainThread(() => { callback(theEvent); });
        }

        /// <summary>
        /// Handle owner for an event carrying several messages, exposed as an array by getMessages.
        /// </summary>
        public class ArubaMultipleMessagesEvent : SafeHandle
        {

            internal ArubaMultipleMessagesEvent(IntPtr handle) : base(IntPtr.Zero, true)
            {
                SetHandle(handle);
            }

            public override bool IsInvalid
            {
                get { return IsClosed || handle == IntPtr.Zero; }
            }

            protected override bool ReleaseHandle()
            {
                NimbleBridge_ArubaMultipleMessagesEvent_Dispose(handle);
                return true;
            }

            /// <summary>
            /// Fetches the native array, converts it while it is still allocated, then frees the
            /// array in the finally block.
            /// </summary>
            public NimbleBridge_ArubaMessage[] getMessages()
            {
                // Starts from the zero-initialised struct, so Size is 0 if the native call throws
                // and the finally then skips disposal.
                NimbleBridge_ArubaMessageArray messages = new NimbleBridge_ArubaMessageArray();
                try
                {
                    messages = NimbleBridge_ArubaMultipleMessagesEvent_getMessages(this);
                    // Conversion runs inside the try, so it finishes before the finally disposes
                    // the native array; for Size 3 it reads three entries starting at Messages.
                    return MarshalUtility.ConvertPtrToArray<NimbleBridge_ArubaMessage>(
                        messages.Size, messages.Messages);
                }
                finally
                {
                    // A descriptor with Size 0 is not passed to dispose; a descriptor left zeroed
                    // by a failed call takes the same path.
                    if (messages.Size > 0)
                    {
                        NimbleBridge_ArubaMessageArray.NimbleBridge_ArubaMessageArray_Dispose(messages);
                    }
                }
            }

        }

        /// <summary>
        /// The show-complete, message-dismissed, store-show-begin and store-show-complete events
        /// have no data getters; their wrappers only deliver the notification and release the
        /// native event.
        /// </summary>
        [DllImport("NimbleCInterface")]
        private static extern void NimbleBridge_ArubaShowCompleteEvent_Dispose(IntPtr wrapper);

        public delegate void ArubaShowCompleteEventCallback(ArubaShowCompleteEvent showCompleteEvent);

        internal delegate void BridgeShowCompleteEventCallback(IntPtr eventPtr, IntPtr callbackDataPtr);

        /// <summary>
        /// Same dispatch pattern; the stored delegate must be an ArubaShowCompleteEventCallback.
        /// </summary>
        [MonoPInvokeCallback(typeof(BridgeShowCompleteEventCallback))]
        internal static void OnShowCompleteEventCallback(IntPtr eventPtr, IntPtr callbackDataPtr)
        {
            NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
            ArubaShowCompleteEvent theEvent = new ArubaShowCompleteEvent(eventPtr);
            ArubaShowCompleteEventCallback callback = (ArubaShowCompleteEventCallback)helper.GetData(callbackDataPtr);
            helper.RunOnMainThread(() => { callback(theEvent); });
        }

        /// <summary>
        /// With no getters, a callback can only react to its arrival and dispose it.
        /// </summary>
        public class ArubaShowCompleteEvent : SafeHandle
        {
            internal ArubaShowCompleteEvent(IntPtr handle) : base(IntPtr.Zero, true)
            {
                SetHandle(handle);
            }

            public override bool IsInvalid
            {
                get { return IsClosed || handle == IntPtr.Zero; }
            }

            protected override bool ReleaseHandle()
            {
                NimbleBridge_ArubaShowCompleteEvent_Dispose(handle);
                return true;
            }
        }

        [DllImport("NimbleCInterface")]
        private static extern void NimbleBridge_ArubaMessageDismissedEvent_Dispose(IntPtr wrapper);

        public delegate void ArubaMessageDismissedEventCallback(ArubaMessageDismissedEvent messageDismissedEvent);

        internal delegate void BridgeMessageDismissedEventCallback(IntPtr eventPtr, IntPtr callbackDataPtr);

        /// <summary>
        /// Same dispatch pattern; the stored delegate must be an
        /// ArubaMessageDismissedEventCallback.
        /// </summary>
        [MonoPInvokeCallback(typeof(BridgeMessageDismissedEventCallback))]
        internal static void OnMessageDismissedEventCallback(IntPtr eventPtr, IntPtr callbackDataPtr)
        {
            NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
            ArubaMessageDismissedEvent theEvent = new ArubaMessageDismissedEvent(eventPtr);
            ArubaMessageDismissedEventCallback callback = (ArubaMessageDismissedEventCallback)helper.GetData(callbackDataPtr);
            helper.RunOnMainThread(() => { callback(theEvent); });
        }

        /// <summary>
        /// Carries no data; it exists so the native dismissed event is released through its own
        /// dispose export.
        /// </summary>
        public class ArubaMessageDismissedEvent : SafeHandle
        {
            internal ArubaMessageDismissedEvent(IntPtr handle) : base(IntPtr.Zero, true)
            {
                SetHandle(handle);
            }

            public override bool IsInvalid
            {
                get { return IsClosed || handle == IntPtr.Zero; }
            }

            protected override bool ReleaseHandle()
            {
                NimbleBridge_ArubaMessageDismissedEvent_Dispose(handle);
                return true;
            }
        }

        [DllImport("NimbleCInterface")]
        private static extern void NimbleBridge_ArubaTrackCompleteEvent_Dispose(IntPtr wrapper);

        /// <summary>
        /// Like the message-ready getter, this returns a separately wrapped
        /// NimbleBridge_ArubaMessage built by the marshaller.
        /// </summary>
        [DllImport("NimbleCInterface")]
        private static extern NimbleBridge_ArubaMessage NimbleBridge_ArubaTrackCompleteEvent_getMessage(ArubaTrackCompleteEvent wrapper);

        public delegate void ArubaTrackCompleteEventCallback(ArubaTrackCompleteEvent trackCompleteEvent);

        internal delegate void BridgeTrackCompleteEventCallback(IntPtr eventPtr, IntPtr callbackDataPtr);

        /// <summary>
        /// Same dispatch pattern; the stored delegate must be an ArubaTrackCompleteEventCallback.
        /// </summary>
        [MonoPInvokeCallback(typeof(BridgeTrackCompleteEventCallback))]
        internal static void OnTrackCompleteEventCallback(IntPtr eventPtr, IntPtr callbackDataPtr)
        {
            NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
            ArubaTrackCompleteEvent theEvent = new ArubaTrackCompleteEvent(eventPtr);
            ArubaTrackCompleteEventCallback callback = (ArubaTrackCompleteEventCallback)helper.GetData(callbackDataPtr);
            helper.RunOnMainThread(() => { callback(theEvent); });
        }

        public class ArubaTrackCompleteEvent : SafeHandle
        {
            internal ArubaTrackCompleteEvent(IntPtr handle) : base(IntPtr.Zero, true)
            {
                SetHandle(handle);
            }

            public override bool IsInvalid
            {
                get { return IsClosed || handle == IntPtr.Zero; }
            }

            protected override bool ReleaseHandle()
            {
                NimbleBridge_ArubaTrackCompleteEvent_Dispose(handle);
                return true;
            }

            /// <summary>
            /// Must be called while the event is open; the returned message has its own handle.
            /// </summary>
            public NimbleBridge_ArubaMessage getMessage()
            {
                return NimbleBridge_ArubaTrackCompleteEvent_getMessage(this);
            }

        }

        [DllImport("NimbleCInterface")]
        private static extern void NimbleBridge_ArubaStoreShowBeginEvent_Dispose(IntPtr wrapper);

        public delegate void ArubaStoreShowBeginEventCallback(ArubaStoreShowBeginEvent storeShowBeginEvent);

        internal delegate void BridgeStoreShowBeginEventCallback(IntPtr eventPtr, IntPtr callbackDataPtr);

        /// <summary>
        /// Same dispatch pattern; the stored delegate must be an ArubaStoreShowBeginEventCallback.
        /// </summary>
        [MonoPInvokeCallback(typeof(BridgeStoreShowBeginEventCallback))]
        internal static void OnStoreShowBeginEventCallback(IntPtr eventPtr, IntPtr callbackDataPtr)
        {
            NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
            ArubaStoreShowBeginEvent theEvent = new ArubaStoreShowBeginEvent(eventPtr);
            ArubaStoreShowBeginEventCallback callback = (ArubaStoreShowBeginEventCallback)helper.GetData(callbackDataPtr);
            helper.RunOnMainThread(() => { callback(theEvent); });
        }

        /// <summary>
        /// Carries no data; it exists so the native store-show-begin event is freed through its own
        /// export.
        /// </summary>
        public class ArubaStoreShowBeginEvent : SafeHandle
        {
            internal ArubaStoreShowBeginEvent(IntPtr handle) : base(IntPtr.Zero, true)
            {
                SetHandle(handle);
            }

            public override bool IsInvalid
            {
                get { return IsClosed || handle == IntPtr.Zero; }
            }

            protected override bool ReleaseHandle()
            {
                NimbleBridge_ArubaStoreShowBeginEvent_Dispose(handle);
                return true;
            }
        }

        [DllImport("NimbleCInterface")]
        private static extern void NimbleBridge_ArubaStoreShowCompleteEvent_Dispose(IntPtr wrapper);

        public delegate void ArubaStoreShowCompleteEventCallback(ArubaStoreShowCompleteEvent storeShowCompleteEvent);

        internal delegate void BridgeStoreShowCompleteEventCallback(IntPtr eventPtr, IntPtr callbackDataPtr);

        /// <summary>
        /// Same dispatch pattern; the stored delegate must be an
        /// ArubaStoreShowCompleteEventCallback.
        /// </summary>
        [MonoPInvokeCallback(typeof(BridgeStoreShowCompleteEventCallback))]
        internal static void OnStoreShowCompleteEventCallback(IntPtr eventPtr, IntPtr callbackDataPtr)
        {
            NimbleBridge_CallbackHelper helper = NimbleBridge_CallbackHelper.Get();
            ArubaStoreShowCompleteEvent theEvent = new ArubaStoreShowCompleteEvent(eventPtr);
            ArubaStoreShowCompleteEventCallback callback = (ArubaStoreShowCompleteEventCallback)helper.GetData(callbackDataPtr);
            helper.RunOnMainThread(() => { callback(theEvent); });
        }

        /// <summary>
        /// Carries no data; it exists so the native store-show-complete event is freed through its
        /// own export.
        /// </summary>
        public class ArubaStoreShowCompleteEvent : SafeHandle
        {
            internal ArubaStoreShowCompleteEvent(IntPtr handle) : base(IntPtr.Zero, true)
            {
                SetHandle(handle);
            }

            public override bool IsInvalid
            {
                get { return IsClosed || handle == IntPtr.Zero; }
            }

            protected override bool ReleaseHandle()
            {
                NimbleBridge_ArubaStoreShowCompleteEvent_Dispose(handle);
                return true;
            }
        }
    }
}
