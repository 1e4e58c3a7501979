/*
 * Defines small HTTPGameData results for post calls: one with a URI and sign-up time, and others
 * that carry a single match id, play id or user id.
 */
using System;

namespace Network
{
    public class MayhemPostData
    {
        public string URI = string.Empty;
        /// <summary>
        /// Starts at DateTime.MinValue and keeps that value until it is assigned.
        /// </summary>
        public DateTime SignupTime = DateTime.MinValue;
    }

    public class HTTPMayhemPostData : HTTPGameData
    {
        public MayhemPostData Post = new MayhemPostData();
    }

    public class HTTPMayhemPostPlayData : HTTPGameData
    {
        public string matchId = string.Empty;
        public int playId = 0;
    }
    public class HTTPMayhemPostUser : HTTPGameData
    {
        public string userID = string.Empty;
    }
    public class HTTPMayhemPostMatch : HTTPGameData
    {
        public string matchID = string.Empty;
    }
}
