using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// A proxy for the C FriendsRefreshImageUri write-only interface.
/// </summary>
public class NimbleBridge_FriendsRefreshImageUrl : NimbleBridge_FriendsRefreshScope
{
	[DllImport("NimbleCInterface")]
	static extern IntPtr NimbleBridge_FriendsRefreshImageUrl_FriendsRefreshImageUrl(IntPtr userIds);
	[DllImport("NimbleCInterface")]
	static extern IntPtr NimbleBridge_FriendsRefreshImageUrl_getTargetedFriendIds(NimbleBridge_FriendsRefreshImageUrl wrapper);

	/// <summary>
	/// Constructs FriendsRefreshImageUrl specifing which user IDs should be reloaded.
	/// </summary>
	/// <param name="userIds">User IDs we want to refresh</param>
	public NimbleBridge_FriendsRefreshImageUrl(string[] userIds)
		: base(IntPtr.Zero)
	{
		// A null array is treated as an empty list, so the native side receives an array holding
		// only the terminating null pointer.
		if (userIds == null)
		{
			userIds = new string[] { };
		}
		// marshal the strings to unmanaged memory
		IntPtr[] intPtrs = null;
		IntPtr arrayUnmanaged = IntPtr.Zero;
		try
		{
			// One extra slot holds the null terminator, e.g. 2 IDs give 3 pointers.
			intPtrs = new IntPtr[userIds.Length + 1];
			arrayUnmanaged = Marshal.AllocHGlobal(intPtrs.Length * Marshal.SizeOf(typeof(IntPtr)));
			for (int i = 0; i < userIds.Length; i++)
			{
				intPtrs[i] = Marshal.StringToHGlobalAnsi(userIds[i]);
			}

			intPtrs[userIds.Length] = IntPtr.Zero; // terminate list with NULL character
			Marshal.Copy(intPtrs, 0, arrayUnmanaged, intPtrs.Length);

			// Make the call:
			SetHandle(NimbleBridge_FriendsRefreshImageUrl_FriendsRefreshImageUrl(arrayUnmanaged));
		}
		finally
		{
			// free allocated memory
			if (intPtrs != null)
			{
				// Entries never allocated are still IntPtr.Zero and are skipped. All unmanaged
				// memory is released after the native constructor returns, so it must copy what it
				// keeps.
				for (int i = 0; i < userIds.Length; i++)
				{
					if (intPtrs[i] != IntPtr.Zero)
					{
						Marshal.FreeHGlobal(intPtrs[i]);
					}
				}
			}
			if (arrayUnmanaged != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(arrayUnmanaged);
			}
		}
	}
	/// <summary>
	/// Internal constructor from a C handle
	/// </summary>
	/// <param name="handle">Object handle</param>
	internal NimbleBridge_FriendsRefreshImageUrl(IntPtr handle)
		: base(handle)
	{
	}
	/// <summary>
	/// Get the targeted friend IDs (which user IDS this object is meant to refresh).
	/// </summary>
	/// <returns>User IDs to refresh</returns>
	public string[] GetTargetedFriendIds()
	{
		List<string> result = new List<string>();
		IntPtr friendIdsPtr = NimbleBridge_FriendsRefreshImageUrl_getTargetedFriendIds(this);
		// The result is read as a null-terminated pointer array, and the first entry is checked
		// before the loop starts.
		IntPtr stringPtr = Marshal.ReadIntPtr(friendIdsPtr);
		int i = 1;

		// Traverse the list & accumulate values into the result array:
		while (stringPtr != IntPtr.Zero)
		{
			result.Add(Marshal.PtrToStringAnsi(stringPtr));
			// Element i is read at offset i times the pointer size.
			stringPtr = Marshal.ReadIntPtr(friendIdsPtr, i * Marshal.SizeOf(typeof(IntPtr)));
			i++;
		}
        // Explicitly delete the memory of the byte array created on the native side:
        NimbleBridge_FriendsList.DeleteStringArray(friendIdsPtr);
		// The managed copies stay valid even though the native array has been deleted.
		return result.ToArray();
	}
}
