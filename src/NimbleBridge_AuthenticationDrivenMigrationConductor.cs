using UnityEngine;

/// <summary>
/// Login and pending migration get resolvers. HandleLogout has none, so it cannot report
/// completion.
/// </summary>
public interface NimbleBridge_AuthenticationDrivenMigrationConductor : NimbleBridge_AuthenticationConductor
{
	// Called when new auth data appears. The game needs to call the resolver when it's done.
	void HandleLogin(NimbleBridge_MigrationLoginResolver resolver);

	// Called when the auth data is lost. The game needs to call the resolver when it's done.
	void HandleLogout();

	// Called when there exists a player from a previous migration that exists at this time. The game needs to call the resolver with a decision.
	void HandlePendingMigration(NimbleBridge_PendingMigrationResolver resolver);
};
