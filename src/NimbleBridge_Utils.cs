/*
 * Native byte buffer and key/value map layouts: lengths plus raw pointers.
 */
using System;

internal struct NimbleBridge_Data
{
	public Int32 length;
	public IntPtr bytes;
}

internal struct NimbleBridge_Map
{
	public Int32 length;
	public IntPtr keys;
	public IntPtr values;
}
