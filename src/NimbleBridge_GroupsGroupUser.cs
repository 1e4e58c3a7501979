/*
 * Holds a group member's ids, inviter, timestamp and role; equality compares only userId and
 * ignores every other field.
 */
using System;

public struct NimbleBridge_GroupsGroupUser : IEquatable<NimbleBridge_GroupsGroupUser>
{
    public string userId;
    public string invitedBy;
    public string nucleusId;
    public long timestamp;
    public string role;

    public bool Equals(NimbleBridge_GroupsGroupUser other)
    {
        return userId == other.userId;
    }
};
