/*
 * Declares the callback delegates and data types for group operations. Each callback delivers its
 * result together with a NimbleBridge_Error, and the list callbacks also carry a start index and
 * count. The structs hold group details, join options and roles. The two Array structs pair an
 * element count with an IntPtr, the layout for a block of elements held in unmanaged memory.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public delegate void DetailedGroupListCallback(Int32 startIndex, Int32 count, NimbleBridge_GroupsDetailedGroup[] groups, NimbleBridge_Error error);
public delegate void GenericCallback(NimbleBridge_Error error);
public delegate void GroupCreationCallback(NimbleBridge_GroupsGroup group, NimbleBridge_Error error);
public delegate void GroupDetailsCallback(NimbleBridge_GroupsDetailedGroup group, NimbleBridge_Error error);
public delegate void GroupDetailsUserListCallback(NimbleBridge_GroupsDetailedGroup group, Int32 startIndex, Int32 count, NimbleBridge_GroupsGroupUser[] users, NimbleBridge_Error error);
/// <summary>
/// result distinguishes an immediate join, a join pending approval and an error, alongside the
/// separate error value.
/// </summary>
public delegate void GroupJoinCallback(NimbleBridge_GroupsGroup group, string userId, NimbleBridge_JoinResult result, NimbleBridge_Error error);
public delegate void GroupJoinOptionsCallback(NimbleBridge_GroupsGroup group, NimbleBridge_GroupJoinOptions joinOptions, NimbleBridge_Error error);
public delegate void GroupJoinURLCallback(NimbleBridge_GroupsGroup group, string url, NimbleBridge_Error error);
public delegate void GroupListCallback(Int32 startIndex, Int32 count, NimbleBridge_GroupsGroup[] groups, NimbleBridge_Error error);
public delegate void GroupRolesCallback(NimbleBridge_GroupsGroup group, string defaultRole, NimbleBridge_GroupsGroupRole[] roles, NimbleBridge_Error error);
public delegate void GroupUserBatchCallback(NimbleBridge_GroupsGroup group, string[] userIds, NimbleBridge_Error error);
public delegate void GroupUserCallback(NimbleBridge_GroupsGroup group, string userId, NimbleBridge_Error error);
public delegate void GroupUserListCallback(NimbleBridge_GroupsGroup group, Int32 startIndex, Int32 count, NimbleBridge_GroupsGroupUser[] users, NimbleBridge_Error error);

public struct NimbleBridge_GroupsGroupDetails
{
	public Int64 creator;
	public Int64 dateCreated;
	public Int64 size;
	public Int64 maxSize;
	public Int64 lastAccessDate;
	public string groupTypeId;
	public Dictionary<string, string> attributes;
	public NimbleBridge_GroupsGroupRole[] roles;
	public bool hasOverridenJoinOptions;
	public bool isFreeJoin;
	public bool canInviteToJoin;
	public bool isPasswordProtected;
	public bool canUserRequestMembership;
	public string shortName;
	public string inviteURLKey;
};

/// <summary>
/// Holds the same four flags as NimbleBridge_GroupsGroupDetails, delivered on their own through
/// GroupJoinOptionsCallback.
/// </summary>
public struct NimbleBridge_GroupJoinOptions
{
	public bool isFreeJoin;
	public bool canInviteToJoin;
	public bool isPasswordProtected;
	public bool canUserRequestMembership;
};

public struct NimbleBridge_GroupsGroupRole
{
	public string maxICanBan;
	public string maxICanKick;
	public string maxICanPromote;
	public string maxICanDemote;
	public string name;
	public string[] activities;
	public bool obsoleted;
};

/// <summary>
/// size is the element count and roles points at the first element; nothing in the struct ties size
/// to the memory roles points at.
/// </summary>
public struct NimbleBridge_GroupsGroupRoleArray
{
	public Int32 size;
	public IntPtr roles;
};

/// <summary>
/// Declared internal, unlike the role array, so it is visible only within this assembly.
/// </summary>
internal struct NimbleBridge_GroupsGroupUserArray
{
	public Int32 size;
	public IntPtr users;
};

public enum NimbleBridge_JoinResult
{
	JOINED,
	PENDING_APPROVAL,
	ERROR
};
