/// <summary>
/// Callbacks for sending an invitation and for a user search result.
/// </summary>
public delegate void NimbleFriendInvitationCallback(bool sentSuccessfully, NimbleBridge_Error error);
public delegate void NimbleUserSearchCallback(NimbleBridge_User[] users, NimbleBridge_Error error);
