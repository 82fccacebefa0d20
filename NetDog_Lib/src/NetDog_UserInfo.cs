/*
 * Defines serializable records for NetDog user profiles, profiles with online state and IP, named
 * groups with member strings, and friend status entries.
 */
using System;
using System.Collections.Generic;

namespace NetDog_Lib
{
    [Serializable]
    public class NetDog_UserInfo
    {
        public string UserID;
        public string NickName;
        public string Signature;
        /// <summary>
        /// Image bytes that the friends window turns into an avatar through
        /// NetDog_Icon.ByteArrayToBitmapImage.
        /// </summary>
        public byte[] userHeand;
    }

    [Serializable]
    public class NetDog_UserInfo_Basic : NetDog_UserInfo
    {
        public bool IsOnline;
        public string userip;
    }

    [Serializable]
    public class NetDog_Group
    {
        public string GroupName;
        public List<string> Members = new List<string>();
    }

    [Serializable]
    public class Friend_stats
    {
        public string userID;
        public string ip;
        public string stats;
    }
}
