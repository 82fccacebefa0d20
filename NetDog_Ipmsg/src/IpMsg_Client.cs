/*
 * Defines the delegate types raised by IPMsg_ClientMananger, the record kept for each IPMSG peer
 * with its received messages, a timestamped message entry, and the nickname announced for this
 * user, which defaults to the OS user name.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace NetDog_Ipmsg
{
    public delegate void IPMsg_General(string ip, string message, IpMsg_Client ic);
    /// <summary>
    /// The manager always passes 1 as count, together with the client that was added or removed.
    /// </summary>
    public delegate void IPMsg_General_Entry(int count, IpMsg_Client cc);
    public delegate void IPMsg_General_Exit(int count, IpMsg_Client cc);

    /// <summary>
    /// 局域网里的一个IPMSG/飞秋用户
    /// </summary>
    public class IpMsg_Client
    {
        public string User_NickName;
        public string IP;
        /// <summary>
        /// 对方是飞秋
        /// </summary>
        public bool IsFerQ;
        /// <summary>
        /// 对方发过群发(广播)消息
        /// </summary>
        public bool IsAd;
        /// <summary>
        /// The receive thread appends one entry for each SENDMSG from this peer.
        /// </summary>
        public List<MessageInfo> Message = new List<MessageInfo>();
        /// <summary>
        /// 对方最后一次说话的地址和端口
        /// </summary>
        internal IPEndPoint EndPoint;
    }

    public class MessageInfo
    {
        public string Message;
        public DateTime MessageTime;
    }

    public class Configuration
    {
        /// <summary>
        /// 上线时通告的昵称
        /// </summary>
        public string User_NickName = Environment.UserName;
    }
}
