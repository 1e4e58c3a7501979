/*
 * Turns a native group-details record into the managed NimbleBridge_GroupsGroupDetails. GetDetails
 * calls the native getter, which returns the record by value. ToGroupDetails then copies the
 * scalar fields and flags, converts the attributes pointer into a dictionary, and turns the roles
 * pointer and count into role objects.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Field order and types define the native layout, so reordering or resizing a field would misread
/// every field after it.
/// </summary>
internal struct NimbleBridge_GroupsGroupDetailsImpl
{
	public long creator;
	public long dateCreated;
	public long size;
	public long maxSize;
	public long lastAccessDate;

	public System.String groupTypeId;
	public IntPtr attributes; //NimbleBridge_Dictionary_HandleIn
	public NimbleBridge_GroupsGroupRoleArray rolesArray;

	/// <summary>
	/// Each flag is marshalled as one byte, matching single-byte native booleans rather than the
	/// default four-byte form.
	/// </summary>
	[MarshalAs(UnmanagedType.I1)]
	public bool hasOverriddenJoinOptions;
	[MarshalAs(UnmanagedType.I1)]
	public bool isFreeJoin;
	[MarshalAs(UnmanagedType.I1)]
	public bool canInviteToJoin;
	[MarshalAs(UnmanagedType.I1)]
	public bool isPasswordProtected;
	[MarshalAs(UnmanagedType.I1)]
	public bool canUserRequestMembership;

	public string shortName;
	public string inviteURLKey;

	public NimbleBridge_GroupsGroupDetails ToGroupDetails()
	{
		var details = new NimbleBridge_GroupsGroupDetails();
		details.creator = creator;
		details.dateCreated = dateCreated;
		details.size = size;
		details.maxSize = maxSize;
		details.lastAccessDate = lastAccessDate;

		details.groupTypeId = groupTypeId;
		details.attributes = MarshalUtility.ConvertPtrToDictionary(attributes);
		var rolesArray = MarshalUtility.ConvertPtrToArray<NimbleBridge_GroupsGroupRoleImpl>(this.rolesArray.size, this.rolesArray.roles);
		// The array is sized from rolesArray.size, and the loop fills it in the order the native
		// records appear.
		details.roles = new NimbleBridge_GroupsGroupRole[this.rolesArray.size];
		int index = 0;
		foreach (var role in rolesArray)
		{
			details.roles[index] = role.ToRole();
			index++;
		}

		details.hasOverridenJoinOptions = hasOverriddenJoinOptions;
		details.isFreeJoin = isFreeJoin;
		details.canInviteToJoin = canInviteToJoin;
		details.isPasswordProtected = isPasswordProtected;
		details.canUserRequestMembership = canUserRequestMembership;
		details.shortName = shortName;
		details.inviteURLKey = inviteURLKey;

		return details;
	}
}

public class NimbleBridge_GroupsDetailedGroup : NimbleBridge_GroupsGroup
{
	[DllImport ("NimbleCInterfaceMessaging")]
	private static extern NimbleBridge_GroupsGroupDetailsImpl NimbleBridge_DetailedGroup_getDetails (NimbleBridge_GroupsDetailedGroup wrapper);

	internal NimbleBridge_GroupsDetailedGroup (IntPtr handle) : base (handle)
	{
	}

	///The read only details for this group.
	public NimbleBridge_GroupsGroupDetails GetDetails()
	{
		return NimbleBridge_DetailedGroup_getDetails(this).ToGroupDetails();
	}

}
