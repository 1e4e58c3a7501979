/*
 * Holds a list of user records that pair two user ids with a last-activity span and a sign-up
 * time, and an HTTPGameData wrapper for the list. The list's copy constructor clones each record,
 * so the copy shares no record objects with the source.
 */
using System;
using System.Collections.Generic;

namespace Network
{
    public class MayhemPostUserListPropertiesData
    {
        public string MayhemUserID = string.Empty;
        public string SocialUserID = string.Empty;
        /// <summary>
        /// A TimeSpan rather than a date, starting at zero until it is assigned.
        /// </summary>
        public TimeSpan LastActivity = TimeSpan.Zero;
        public DateTime SignupTime = DateTime.MinValue;

        public MayhemPostUserListPropertiesData()
        {
        }

        public MayhemPostUserListPropertiesData(MayhemPostUserListPropertiesData copy)
        {
            MayhemUserID = copy.MayhemUserID;
            SocialUserID = copy.SocialUserID;
            LastActivity = copy.LastActivity;
            SignupTime = copy.SignupTime;
        }
    }


    public class MayhemPostUserListData
    {
        public List<MayhemPostUserListPropertiesData> List { get; private set; }

        public MayhemPostUserListData()
        {
            List = new List<MayhemPostUserListPropertiesData>();
        }

        public MayhemPostUserListData(MayhemPostUserListData copy)
        {
            List = new List<MayhemPostUserListPropertiesData>();
            // Each record is rebuilt with its copy constructor; all four fields are immutable
            // values, so the copies are fully independent.
            copy.List.ForEach((userData) => List.Add(new MayhemPostUserListPropertiesData(userData)));
        }
    }

    public class HTTPMayhemPostUserListData : HTTPGameData
    {
        public MayhemPostUserListData Users = new MayhemPostUserListData();
    }
}
