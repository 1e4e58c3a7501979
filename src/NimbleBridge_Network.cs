/*
 * Cdecl function-pointer signatures for native code, each passing a handle pointer and a
 * callback-data pointer.
 */
using System;
using System.Runtime.InteropServices;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)] internal delegate void BridgeNetworkConnectionCallback(IntPtr handlePtr, IntPtr callbackDataPtr);
[UnmanagedFunctionPointer(CallingConvention.Cdecl)] internal delegate void BridgeSynergyNetworkConnectionCallback(IntPtr handlePtr, IntPtr callbackDataPtr);
