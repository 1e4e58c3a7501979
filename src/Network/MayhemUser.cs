/*
 * Represents one user by ID and owns a single MayhemUserStats instance, which it fills either from
 * local values or from a server stats request. DownloadStats asks the main logged-in network
 * client for this user's stats and passes itself as the listener. The reply arrives in
 * OnRequestSucceed, which applies only the rows whose UserId equals ID and then posts the
 * users-stats-refreshed signal. Error replies, failures and cancellations are only logged, and
 * only when logging is enabled.
 */
using cyteria.bellevo.framework;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Network;
using System;
using Game;

namespace Network
{
    public class MayhemUser : IGameDataListener, ILoggable
    {
        /// <summary>
        /// Created once and never replaced: SetStats copies into this instance, so a reference
        /// taken from Stats stays valid across updates.
        /// </summary>
        private MayhemUserStats _stats = new MayhemUserStats();

        public string ID { get; set; }
        public string Uri { get; set; }
        /// <summary>
        /// Text of the current ranking; until a ranking stat arrives this is the default "1200".
        /// </summary>
        public string Rating { get { return _stats.RankingValue.ToString(); } }
        public MayhemUserStats Stats { get { return _stats; } }
        
        public void SetMayhemUserData(MayhemPostUserListPropertiesData data)
        {
            ID = data.MayhemUserID;
        }

        public void SetMayhemUserData(NimbleUserInfo data)
        {
            ID = data.MayhemUserID;
        }

        public void UpdateStats(List<MayhemGetUserStatsData> stats)
        {
            Stats.Update(stats);
        }
        
        public void UpdateStats(MayhemUserStats.StatsType statsType, int value, string stringValue)
        {
            Stats.Update(statsType, value, stringValue);
        }

        public void SetStats(MayhemUserStats stats)
        {
            _stats.CopyFrom(stats);
        }

        /// <summary>
        /// ID must be set first, since it is the only user named in the request.
        /// </summary>
        public void DownloadStats()
        {
            Singleton<NetworkClient>.Instance.MainLoggedInClient.GetStatsList(this, new List<string> { ID }); 
        }

        #region IGameDataListener

        public void OnRequestSucceed(RequestType requestType, HTTPGameData gameData)
        {
            if (gameData.ErrorData == null)
            {
                if (requestType == RequestType.MAYHEM_POST_STATSLIST)
                {
                    var statsResult = gameData as HTTPMayhemGetUserStatsData;
                    if (statsResult != null)
                    {
                        // Rows are grouped by UserId and only the group matching ID is applied, so
                        // a reply that covers several users updates just this one.
                        var statsGroups = statsResult.StatsUser.GroupBy(x => x.UserId).Select(Enumerable.ToList);
                        if (statsGroups != null)
                        {
                            foreach (var group in statsGroups)
                            {
                                if (group.First().UserId == ID)
                                {
                                    UpdateStats(group);
                                }
                            }
                            // Posted after the loop even when no group matched this user.
                            SignalExtensions.Post(Singleton<GameSignals>.Instance.UsersStatsRefreshed);
                        }
                        
                    }
                }
            }
            else
            {
                HTTPMayhemErrorData errorData = (HTTPMayhemErrorData)gameData.ErrorData;
                if (this.IsLogEnabled())
                {
                    this.LogError(string.Format("MayhemUser Error! DownloadStats - TYPE:{0}, FIELD: {1}", errorData.Type, errorData.Field));
                }
            }
        }

        public void OnRequestFailed(RequestType requestType, TransmissionErrorCode code)
        {
            if (this.IsLogEnabled())
            {
                this.LogError(string.Format("MayhemUser Error! - DownloadStats::OnRequestFailed() code: {0}", code));
            }
        }

        public void OnRequestCancelled(RequestType requestType)
        {
            if (this.IsLogEnabled())
            {
                this.LogError(string.Format("MayhemUser Error! - DownloadStats::OnRequestCancelled()"));
            }
        }

        #endregion
    }
}
