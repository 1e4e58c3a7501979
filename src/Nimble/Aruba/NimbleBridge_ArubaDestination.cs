/*
 * Wraps a native destination pointer in a SafeHandle, so the runtime frees it through the native
 * dispose call. It forwards queries for the destination's text, id and messages to the
 * NimbleCInterface library. getMessages copies the native message array into managed message
 * objects and then disposes of the native array.
 */
using System;
using System.Runtime.InteropServices;


namespace Nimble.Aruba
{
    public class NimbleBridge_ArubaDestination : SafeHandle
    {
        [DllImport("NimbleCInterface")]
        static extern void NimbleBridge_ArubaDestination_Dispose(IntPtr wrapper);

        [DllImport("NimbleCInterface")]
        static extern string NimbleBridge_ArubaDestination_ToString(NimbleBridge_ArubaDestination wrapper);

        [DllImport("NimbleCInterface")]
        static extern int NimbleBridge_ArubaDestination_getDestinationId(NimbleBridge_ArubaDestination wrapper);

        [DllImport("NimbleCInterface")]        
        static extern NimbleBridge_ArubaMessageArray NimbleBridge_ArubaDestination_getMessages(NimbleBridge_ArubaDestination wrapper);

        /// <summary>
        /// The base class starts with a zero handle and ownsHandle set to true, so the pointer set
        /// here is later freed by ReleaseHandle.
        /// </summary>
        internal NimbleBridge_ArubaDestination(IntPtr handle) : base(IntPtr.Zero, true)
        {   
            this.SetHandle(handle);
        }
        
        public override bool IsInvalid
        {
            // A zero pointer counts as invalid, so SafeHandle does not call ReleaseHandle for it.
            get { return IsClosed || handle == IntPtr.Zero; }
        }

        protected override bool ReleaseHandle()
        {
            NimbleBridge_ArubaDestination_Dispose(handle);
            return true;
        }
        
        public string toString()
        {
            return NimbleBridge_ArubaDestination_ToString(this);
        }

        public int getDestinationId()
        {
            return NimbleBridge_ArubaDestination_getDestinationId(this);
        }

        public NimbleBridge_ArubaMessage[] getMessages()
        {
            NimbleBridge_ArubaMessageArray arr = new NimbleBridge_ArubaMessageArray();
            try
            {
                arr = NimbleBridge_ArubaDestination_getMessages(this);
                return MarshalUtility.ConvertPtrToArray<NimbleBridge_ArubaMessage>(arr.Size, arr.Messages);
            }
            finally
            {
                // The native array is disposed of only when Size is positive, and this still
                // happens if the conversion above throws.
                if (arr.Size > 0)
                {
                    NimbleBridge_ArubaMessageArray.NimbleBridge_ArubaMessageArray_Dispose(arr);
                }
            }
            
        }
    }
}
