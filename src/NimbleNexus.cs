using UnityEngine;

/// <summary>
/// This variant hands the game a resolver for each call, and the game must call it when done.
/// </summary>
public interface NimbleBridge_GenericAuthenticationConductor : NimbleBridge_AuthenticationConductor
{
	// Called when our player logs in. Happens after we log out, and pesumably after a failed login attempt. The game needs to call the resolver when it's done.
	void HandleLogin(NimbleBridge_GenericLoginResolver resolver);

	// Called when a player logs out. The game needs to cause that to happen and call the resolver when it's doone.
	void HandleLogout(NimbleBridge_GenericLogoutResolver resolver);

};

/// <summary>
/// Unlike the generic conductor, this variant takes no resolver, so it has no way to report
/// completion.
/// </summary>
public interface NimbleBridge_PlainAuthenticationConductor : NimbleBridge_AuthenticationConductor
{
	void HandleLogin();

	void HandleLogout();
};
