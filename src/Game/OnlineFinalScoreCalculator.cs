/*
 * Fetches the current match's final per-user scores from the server and writes them into the
 * engine's scoring state. CalculateFinalScore sends the request and passes itself as the listener,
 * so the result comes back through the network callbacks. Each outcome of this request (success, a
 * server error payload, a failure, a cancellation or a missing current match) ends by posting
 * GameEndUpdateCompleted, so the game-end flow moves on either way.
 */
using System.Collections.Generic;
using framework = cyteria.bellevo.framework;

namespace Game {
    public class OnlineFinalScoreCalculator : Engine.IFinalScoreCalculator, Network.IGameDataListener, ILoggable {
        private Network.MayhemSocialClient _client;

        public OnlineFinalScoreCalculator(Network.MayhemSocialClient client) {
            _client = client;
        }

        public void CalculateFinalScore() {
            ScrabbleMatch currentMatch = framework.Singleton<MatchSessionManager>.Instance.CurrentMatch;
            if (currentMatch == null) {
                ProcessError("CalculateFinalScore: currentMatch is null!");
                return;
            }

            // The reply arrives in OnRequestSucceed, OnRequestFailed or OnRequestCancelled, and
            // each one checks the request type, so callbacks for other request types do nothing.
            _client.GetScrabbleMatchUserScores(this, currentMatch.MatchID);
        }

        public void OnRequestSucceed(Network.RequestType requestType, Network.HTTPGameData gameData) {
            if (requestType == Network.RequestType.MAYHEM_GET_SCRABBLE_MATCH_USER_SCORES) {
                Network.HTTPMayhemErrorData error = Network.NetworkUtils.GetMayhemError(gameData);
                if (error != null) {
                    // An error payload is handled like a transport failure: it is logged and the
                    // completion signal is still posted.
                    OnRequestFailed(requestType, Network.TransmissionErrorCode.CODE_ERROR_GENERIC);
                } else {
                    List<Network.MayhemMatchUserData> users = (gameData as Network.HTTPMatchUserScoresData).Users;
                    Engine.EngineAPI engineAPI = framework.Singleton<Engine.EngineAPI>.Instance;
                    ScrabbleMatch currentMatch = framework.Singleton<MatchSessionManager>.Instance.CurrentMatch;
                    if (currentMatch == null) {
                        ProcessError("OnRequestSucceed: currentMatch is null!");
                        return;
                    }

                    for (int i = 0; i < users.Count; ++i) {
                        Network.MayhemMatchUserData userData = users[i];
                        ScrabbleUser user = currentMatch.GetUser(userData.UserId);
                        int score = userData.UserScore;
                        // Net bonus is the bonus minus the penalty. For example, Bonus 10 and
                        // Penality 4 give 6; the score is passed separately.
                        int bonus = userData.Bonus - userData.Penality;
                        // A user who is not in the match is only logged. The loop keeps going, so
                        // the remaining users are still scored.
                        if (user != null) {
                            engineAPI.SetPlayerScoringState(user.Index, score, bonus);
                        } else if (this.IsLogEnabled()) {
                            this.LogError("OnRequestSucceed: couldn't find user by userId=" + userData.UserId);
                        }
                    }

                    Engine.EngineSignals signals = framework.Singleton<Engine.EngineSignals>.Instance;
                    signals.GameEndUpdateCompleted.Post();
                }
            }
        }

        public void OnRequestFailed(Network.RequestType requestType, Network.TransmissionErrorCode code) {
            if (requestType == Network.RequestType.MAYHEM_GET_SCRABBLE_MATCH_USER_SCORES) {
                ProcessError("request failed");
            }
        }

        public void OnRequestCancelled(Network.RequestType requestType) {
            if (requestType == Network.RequestType.MAYHEM_GET_SCRABBLE_MATCH_USER_SCORES) {
                ProcessError("request cancelled");
            }
        }

        /// <summary>
        /// Posting the completion signal here lets error paths end the game-end update, just as
        /// success does.
        /// </summary>
        private void ProcessError(string errorMsg) {
            if (this.IsLogEnabled()) {
                this.LogError(errorMsg);
            }

            Engine.EngineSignals signals = framework.Singleton<Engine.EngineSignals>.Instance;
            signals.GameEndUpdateCompleted.Post();
        }
    }
}
