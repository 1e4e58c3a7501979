/*
 * Holds a role record whose activities field is a raw char** pointer; ToRole copies it into a
 * managed NimbleBridge_GroupsGroupRole, passing each string and flag through and turning
 * activities into an array.
 */
using System;
using UnityEngine;

internal struct NimbleBridge_GroupsGroupRoleImpl
{
    public string maxICanBan;
    public string maxICanKick;
    public string maxICanPromote;
    public string maxICanDemote;
    public string name;
    public IntPtr activities; // char**
    public bool obsoleted;

    public NimbleBridge_GroupsGroupRole ToRole()
    {
        NimbleBridge_GroupsGroupRole groupRole = new NimbleBridge_GroupsGroupRole();
        groupRole.maxICanBan = this.maxICanBan;
        groupRole.maxICanKick = this.maxICanKick;
        groupRole.maxICanPromote = this.maxICanPromote;
        groupRole.maxICanDemote = this.maxICanDemote;
        groupRole.name = this.name;
        // Only activities needs conversion, because the other fields are already managed strings
        // and a bool.
        groupRole.activities = MarshalUtility.ConvertPtrToArray(this.activities);
        groupRole.obsoleted = this.obsoleted;
        return groupRole;
    }
}
