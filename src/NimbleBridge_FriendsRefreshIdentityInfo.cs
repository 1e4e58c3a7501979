using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// A proxy for the C FriendsRefreshIdentityInfo write-only interface.
/// </summary>
public class NimbleBridge_FriendsRefreshIdentityInfo : NimbleBridge_FriendsRefreshScope
{
	[DllImport("NimbleCInterface")]
	static extern IntPtr NimbleBridge_FriendsRefreshIdentityInfo_FriendsRefreshIdentityInfo(IntPtr userIds);
	[DllImport("NimbleCInterface")]
	static extern IntPtr NimbleBridge_FriendsRefreshIdentityInfo_getTargetedFriendIds(NimbleBridge_FriendsRefreshIdentityInfo wrapper);

	/// <summary>
	/// Constructs FriendsRefreshIdentityInfo specifing which user IDs should be reloaded.
	/// </summary>
	/// <param name="userIds">User IDs we want to refresh</param>
	public NimbleBridge_FriendsRefreshIdentityInfo(string[] userIds)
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
			// One extra slot holds the null terminator, e.g. 3 IDs give 4 pointers, which is 32
			// bytes on a 64-bit process.
			intPtrs = new IntPtr[userIds.Length + 1];
			arrayUnmanaged = Marshal.AllocHGlobal(intPtrs.Length * Marshal.SizeOf(typeof(IntPtr)));
			for (int i = 0; i < userIds.Length; i++)
			{
				// Each string is copied into its own HGlobal block, so every non-zero entry must
				// be freed in the finally block.
				intPtrs[i] = Marshal.StringToHGlobalAnsi(userIds[i]);
			}

			intPtrs[userIds.Length] = IntPtr.Zero; // terminate list with NULL character
			Marshal.Copy(intPtrs, 0, arrayUnmanaged, intPtrs.Length);

			// Make the call:
			SetHandle(NimbleBridge_FriendsRefreshIdentityInfo_FriendsRefreshIdentityInfo(arrayUnmanaged));
		}
		finally
		{
			// free allocated memory
			if (intPtrs != null)
			{
				// Entries never allocated are still IntPtr.Zero and are skipped. Both the strings
				// and the array are freed after the call, so the native constructor must copy
				// whatever it keeps.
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
	/// Internal constructor from C object to identify
	/// </summary>
	/// <param name="handle">C handle</param>
	internal NimbleBridge_FriendsRefreshIdentityInfo(IntPtr handle)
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
		IntPtr friendIdsPtr = NimbleBridge_FriendsRefreshIdentityInfo_getTargetedFriendIds(this);
		// The native result is a null-terminated array of char pointers. The first element is read
		// separately so that an empty list never enters the loop.
		IntPtr stringPtr = Marshal.ReadIntPtr(friendIdsPtr);
		int i = 1;

		// Traverse the list & accumulate values into the result array:
		while (stringPtr != IntPtr.Zero)
		{
			result.Add(Marshal.PtrToStringAnsi(stringPtr));
			// The offset is scaled by the pointer size, so element i sits at i*8 bytes on 64-bit
			// and at i*4 bytes on 32-bit.
			stringPtr = Marshal.ReadIntPtr(friendIdsPtr, i * Marshal.SizeOf(typeof(IntPtr)));
			i++;
		}
        // Explicitly delete the memory of the byte array created on the native side:
        NimbleBridge_FriendsList.DeleteStringArray(friendIdsPtr);
		// The strings were already copied into managed memory before the native array was deleted
		// above.
		return result.ToArray();
	}
}
