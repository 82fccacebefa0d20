/*
 * Keeps process-wide client state in static fields that the windows share, and wraps a contact's
 * basic info with presence fields that start offline with a default status.
 */
using System.Collections.Generic;
using NetDog_Core;
using NetDog_Lib;
using System.Windows;

namespace NetDog
{
    public static class NetDogServer
    {
        public static NetDog_Client nc;
        public static NetDog_UserInfo myuserInfo;
        public static List<NetDogFriend_Class> FriendList;//联系人列表
        public static List<NetDog_Group> ng;
        /// <summary>
        /// UserMessageBox checks this list by nowip before it creates a new sender for a contact.
        /// </summary>
        public static List<NetDogSendMessage> SendMessageSock = new List<NetDogSendMessage>();
    }

    public class NetDogFriend_Class
    {
        public NetDog_UserInfo_Basic friendInfo;
        public bool IsOnline = false;
        public string stats = "空闲";
        public string IP;
        public NetDogFriend_Class(NetDog_UserInfo_Basic nub)
        {
            this.friendInfo = nub;
        }
    }
}
