/*
 * Wraps a native response handle so it is released through SafeHandle. Getters pass the wrapper
 * itself to native functions, so the marshaller keeps the handle alive for the length of each
 * call. Destinations come back as a native array, are turned into a managed array, and the native
 * array is then disposed.
 */
using System;
using System.Runtime.InteropServices;

namespace Nimble.Aruba {
    public class NimbleBridge_ArubaResponse : SafeHandle {
        [DllImport("NimbleCInterface")]
        private static extern void NimbleBridge_ArubaResponse_Dispose(IntPtr wrapper);

        [DllImport("NimbleCInterface")]
        private static extern string NimbleBridge_ArubaResponse_ToString(NimbleBridge_ArubaResponse wrapper);

        [DllImport("NimbleCInterface")]
        private static extern string NimbleBridge_ArubaResponse_getGovId(NimbleBridge_ArubaResponse wrapper);

        [DllImport("NimbleCInterface")]
        private static extern NimbleBridge_ArubaDestinationArray NimbleBridge_ArubaResponse_getDestinations(NimbleBridge_ArubaResponse wrapper);

        /// <summary>
        /// ownsHandle is true, so ReleaseHandle runs when the wrapper is disposed or finalized; the
        /// handle is set afterwards through SetHandle.
        /// </summary>
        internal NimbleBridge_ArubaResponse(IntPtr handle) :  base(IntPtr.Zero, true) 
        {
            SetHandle(handle);
        }

        public override bool IsInvalid {
            // A zero pointer counts as invalid, so SafeHandle never calls ReleaseHandle for it.
            get { return IsClosed || handle == IntPtr.Zero; }
        }

        protected override bool ReleaseHandle()
        {
            NimbleBridge_ArubaResponse_Dispose(handle);
            return true;
        }

        public string toString()
        {
            return NimbleBridge_ArubaResponse_ToString(this);
        }

        public string getGovId()
        {
            return NimbleBridge_ArubaResponse_getGovId(this);
        }

        public NimbleBridge_ArubaDestination[] getDestinations()
        {
            // Starts as the default value with Size 0, so if the native call throws, the finally
            // block skips disposal.
            var destinations = new NimbleBridge_ArubaDestinationArray();
            try 
            {
                destinations = NimbleBridge_ArubaResponse_getDestinations(this);
                // The conversion runs before the finally block, so the elements are read before
                // the native array is released; for example, Size 3 yields a three-element array
                // and then a dispose.
                return MarshalUtility.ConvertPtrToArray<NimbleBridge_ArubaDestination>(destinations.Size,
                        destinations.Destinations);
            } 
            finally 
            {
                // An empty result (Size 0) is never passed to the native dispose.
                if (destinations.Size > 0) 
                {
                    NimbleBridge_ArubaDestinationArray.NimbleBridge_ArubaDestinationArray_Dispose(destinations);
                }
            }
        }
    }
}
