/*
 * Chooses, when a login would migrate accounts, whether to switch to the authenticator that is
 * logging in or leave things as they are. HandleLogin switches only for the ids "facebook" and
 * "anonymous" and passes AuthenticatorCallback, which logs whether the switch failed or worked.
 * Logout and pending migrations are left as no-ops.
 */
using System;

namespace cyteria.bellevo.framework {
    class MigrationConductor : NimbleBridge_AuthenticationDrivenMigrationConductor, ILoggable, NimbleBridge_AuthenticationConductor {

        public MigrationConductor()
        {
        }

        public void HandleLogin(NimbleBridge_MigrationLoginResolver resolver) {
            // ids is only used for the count logged below, so an empty array just logs "There are
            // 0".
            String[] ids = resolver.GetLoggedInAuthenticatorIds();
            String newId = resolver.GetLoggingInAuthenticatorId();
            if (this.IsLogEnabled()) {
                this.Log("There are " + ids.Length.ToString() + " logged in accounts");
            }
            // String == compares ordinally and case-sensitively, so "Facebook" or a null id goes
            // to Ignore.
            if (newId == "facebook") {
                if (this.IsLogEnabled()) {
                    this.Log("Switching to authenticator FACEBOOK");
                }
                // Both switching branches pass the same callback and differ only in their log
                // text.
                resolver.SwitchAuthenticators(new NimbleBridge_Authenticator.Callback(AuthenticatorCallback));
            } else if (newId == "anonymous") {
                if (this.IsLogEnabled()) {
                    this.Log("Switching to authenticator ANONYMOUS");
                }
                resolver.SwitchAuthenticators(new NimbleBridge_Authenticator.Callback(AuthenticatorCallback));
            } else {
                resolver.Ignore();
            }
        }


        public void HandleLogout() {
            // nothing to do
        }

        public void HandlePendingMigration(NimbleBridge_PendingMigrationResolver resolver) {
            // nothing to do
        }

        private void AuthenticatorCallback(NimbleBridge_Authenticator authenticator,NimbleBridge_Error error) {
            // Failure is detected through the error object's IsNull method, not by comparing error
            // to null.
            if (!error.IsNull()) {
                if (this.IsLogEnabled()) {
                    this.Log("migration error " + error.GetReason());
                }
            } else {
                if (this.IsLogEnabled()) {
                    this.Log("migration for " + authenticator.GetAuthenticatorId() + " worked");
                }
            }
        }
    }
}
