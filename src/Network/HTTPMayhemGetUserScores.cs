/*
 * Holds one player's per-match state: score, bonus, rack size, nudge details, status, ad and
 * refund flags and chat mute status. An HTTPGameData wrapper carries a list of these player
 * records.
 */
using System.Collections.Generic;

namespace Network
{
    public class MayhemMatchUserData
    {
        public int NudgeCount;
        public long NextNudgeDate;
        public int Bonus;
        public int Penality;
        public int UserScore;
        public int RackSize;
        public bool IsAdsDisabled, IsRefundGiven;
        public string UserId = string.Empty;
        public string Status = string.Empty;
        public string NudgeAvailability = string.Empty;
        /// <summary>
        /// Unlike the other strings, this one starts as "ENABLED" rather than empty, so a new
        /// record has that value until it is set.
        /// </summary>
        public string ChatMuteStatus = "ENABLED";

        public MayhemMatchUserData()
        {
        }

        /// <summary>
        /// Copies all twelve fields. Every one is a value type or an immutable string, so the copy
        /// shares nothing mutable with the source.
        /// </summary>
        public MayhemMatchUserData(MayhemMatchUserData copy)
        {
            UserId = copy.UserId;
            Status = copy.Status;
            NudgeAvailability = copy.NudgeAvailability;
            NudgeCount = copy.NudgeCount;
            NextNudgeDate = copy.NextNudgeDate;
            Bonus = copy.Bonus;
            Penality = copy.Penality;
            UserScore = copy.UserScore;
            RackSize = copy.RackSize;
            IsAdsDisabled = copy.IsAdsDisabled;
            IsRefundGiven = copy.IsRefundGiven;
            ChatMuteStatus = copy.ChatMuteStatus;
        }
    }

    public class HTTPMatchUserScoresData : HTTPGameData
    {
        public List<MayhemMatchUserData> Users = new List<MayhemMatchUserData>();
    }
}
