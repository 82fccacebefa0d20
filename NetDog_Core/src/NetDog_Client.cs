/*
 * Client for the main NetDog server. ContentServer registers handlers for six reply IDs, connects
 * to the host on port 25001 with up to six attempts and sends a handshake packet through NetIO.
 * The request methods build packets and send them on that NetIO, so ContentServer must succeed
 * first. NetIO dispatches replies by ID to the Packets.Client classes, whose Parse calls the
 * matching On method here; that method decodes the body and raises an event with the decoded data
 * as the sender argument.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NetDog_Core.Packets.Server;
using System.Security.Cryptography;
using NetDog_Core.Packets.Client;
using NetDog_Lib;
using NetDog_Core.Packets;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;


namespace NetDog_Core
{
    public class NetDog_Client : Client
    {
        public SESSION_STATE state;

        private Dictionary<ushort, Packet> commandTable;
        private Socket sock;
        public bool IsLogin = false;
        /// <summary>
        /// Read from the NETDOG_SERVER environment variable, falling back to a fixed address; it
        /// must parse as an IP address.
        /// </summary>
        private string host = Environment.GetEnvironmentVariable("NETDOG_SERVER") ?? "203.0.113.13";
        private int port = 25001;

        /// <summary>
        /// The payload events pass their data as the sender: a bool, a byte array, a two-string
        /// array or a group list.
        /// </summary>
        public event EventHandler ConnectServer;
        public event EventHandler DisconnectServer;
        public event EventHandler CannotConnectServer;
        public event EventHandler EventOnGetGroupInfo_Request;
        public event EventHandler EventOnLogin_Request;
        public event EventHandler EventOnGetUserInfoBasic_Request;
        public event EventHandler EventOnGetFriendList_Request;
        public event EventHandler EventOnGetFriendStats_Request;
        public event EventHandler EventOnUserOnline;

        public void ContentServer()
        {
            // Reply IDs: 1 login result, 2 friend list, 4 basic user info, 5 friend status, 11
            // user online, 30 group info.
            commandTable = new Dictionary<ushort, Packet>();
            commandTable.Add(1, new Login_Request());
            commandTable.Add(2, new GetFriendList_Request());
            commandTable.Add(4, new GetUserInfoBasic_Request());
            commandTable.Add(5, new GetFriendStats_Request());
            commandTable.Add(11, new UserOnline());
            commandTable.Add(30, new GetGroupInfo_Request());

            sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            bool connected = false;
            // i runs 5 down to 0, giving six attempts 5 seconds apart; on giving up netIO stays
            // unset, so the request methods must not be called.
            for (int i = 5; ; i--)
            {
                if (i < 0)
                {
                    if (CannotConnectServer!=null)
                        CannotConnectServer(this, new EventArgs());
                    Logger.ShowError("Cannot connect to the server,please check the configuration!");
                    return;
                }
                try
                {
                    sock.Connect(new IPEndPoint(IPAddress.Parse(host), port));
                    connected = true;
                }
                catch(Exception e)
                {
                    Logger.ShowError("Failed... Trying again in 5sec");
                    Logger.ShowError(e.ToString());
                    System.Threading.Thread.Sleep(5000);
                    connected = false;
                }
                if (connected){
                    break;
                }
            }

            Logger.ShowInfo("Successfully connected to server");
            state = SESSION_STATE.CONNECTED;
            try
            {
                netIO = new NetIO(sock, commandTable, this);
                netIO.SetMode(NetIO.Mode.GATEWAY);

                // Set before the handshake, which is sent with the same packet and flags as in
                // NetDogSendMessage.
                netIO.FirstLevelLength = 4;
                Packet pingPkt = new Packet(8);
                pingPkt.data[7] = 16;
                netIO.SendPacket(pingPkt, true, true);
            }
            catch(Exception e)
            {
                Logger.ShowWarning(e.StackTrace);
            }
        }

        /// <summary>
        /// Body after the 2-byte ID: a 4-byte name length, a 4-byte password length (both character
        /// counts, not byte counts), then the name and password encoded together with
        /// Global.Unicode.
        /// </summary>
        public void Login(string name, string pass)
        {
            Packet pkt = new Packet(10);
            pkt.ID = 1;
            pkt.PutInt(name.Length);
            pkt.PutInt(pass.Length);
            byte[] namepass = Global.Unicode.GetBytes(name + pass);

            // PutBytes writes into the existing array, so the buffer is enlarged first and the
            // text is written where the two PutInt calls stopped.
            byte[] newData = new byte[pkt.data.Length + namepass.Length];
            pkt.data.CopyTo(newData, 0);
            pkt.data = newData;
            pkt.PutBytes(namepass);
            netIO.SendPacket(pkt);
        }

        /// <summary>
        /// Sends the bodyless ID 4 request; the reply comes back through
        /// OnGetUserInfoBasic_Request.
        /// </summary>
        public void getMyInfo(){
            Packet pkt = new GetUserInfo();
            netIO.SendPacket(pkt);
        }

        /// <summary>
        /// Sends ID 2; the reply arrives at OnGetFriendList_Request.
        /// </summary>
        public void getFirendList(){
            Packet pkt = new GetFriendList();
            netIO.SendPacket(pkt);
        }
        /// <summary>
        /// Sends ID 30; the reply arrives at OnGetGroupInfo_Request.
        /// </summary>
        public void getGroupInfo()
        {
            Packet pkt = new GetGorupInfo();
            netIO.SendPacket(pkt);
        }
        /// <summary>
        /// Sends ID 5 listing the IDs; the reply arrives at OnGetFriendStats_Request.
        /// </summary>
        public void GetFriendStats(string[] friendID)
        {
            Packet pkt = new Packets.Server.GetUserStats(friendID);
            netIO.SendPacket(pkt);
        }

        public override void OnConnect()
        {
            if (ConnectServer != null)
                ConnectServer(this, new EventArgs());
        }

        public override void OnDisconnect()
        {
            if (DisconnectServer != null)
                DisconnectServer(this, new EventArgs());
        }




        /// <summary>
        /// The byte after the ID is 1 on success. IsLogin is set only when a handler is attached,
        /// because the whole body sits inside the null check.
        /// </summary>
        public void OnLogin_Request(Login_Request p)
        {
            if (EventOnLogin_Request!=null)
            {
                p.offset = 2;
                if (p.GetByte()==1)
                {

                    IsLogin = true;
                    EventOnLogin_Request(true, new EventArgs());
                }
                else{
                    EventOnLogin_Request(false, new EventArgs());
                }
            }
        }
        /// <summary>
        /// Reads a 4-byte count, then that many bytes starting at offset 6 (2 ID bytes plus the
        /// count). A count of zero or less raises nothing, and counts above 65535 wrap when cast to
        /// ushort.
        /// </summary>
        public void OnGetUserInfoBasic_Request(GetUserInfoBasic_Request p)
        {
            if (EventOnGetUserInfoBasic_Request!=null)
            {
                p.offset = 2;
                int friendsCount = p.GetInt();
                if (friendsCount>0)
                {
                    byte[] data = p.GetBytes((ushort)friendsCount,6);
                    EventOnGetUserInfoBasic_Request(data, new EventArgs());
                }
            }
        }
        /// <summary>
        /// Same layout as OnGetUserInfoBasic_Request: a count, then that many raw bytes from offset
        /// 6.
        /// </summary>
        public void OnGetFriendList_Request(GetFriendList_Request p)
        {
            if (EventOnGetFriendList_Request!=null)
            {
                p.offset = 2;
                int friendsCount = p.GetInt();
                if (friendsCount > 0)
                {
                    byte[] data = p.GetBytes((ushort)friendsCount, 6);
                    EventOnGetFriendList_Request(data, new EventArgs());
                }
            }
        }
        /// <summary>
        /// Same count-then-bytes layout; the raw bytes are handed on undecoded.
        /// </summary>
        public void OnGetFriendStats_Request(GetFriendStats_Request p)
        {
            if (EventOnGetFriendStats_Request!=null)
            {
                p.offset = 2;
                int statscount = p.GetInt();
                if (statscount > 0)
                {
                    byte[] data = p.GetBytes((ushort)statscount, 6);
                    EventOnGetFriendStats_Request(data, new EventArgs());
                }
            }
        }
        /// <summary>
        /// Body: a length, a user id of that size, a length, a message of that size; raised as a
        /// two-element array of id and message.
        /// </summary>
        public void OnUserOnline(UserOnline p)
        {
            if (EventOnUserOnline!=null)
            {
                p.offset = 2;
                int userlength = p.GetInt();
                string userid = p.GetStringFixedSize((ushort)userlength);
                int msgLength = p.GetInt();
                string msg = p.GetStringFixedSize((ushort)msgLength);
                string[] userinfo = new string[] { userid, msg };
                EventOnUserOnline(userinfo, new EventArgs());
            }
        }


        /// <summary>
        /// Deserializes everything after the ID with BinaryFormatter, limited by GroupInfoBinder,
        /// into a List of NetDog_Group; this runs even without a subscriber, and a rejected type
        /// throws SerializationException out of this method.
        /// </summary>
        internal void OnGetGroupInfo_Request(GetGroupInfo_Request p)
        {
            p.offset = 2;

            byte[] data = p.GetBytes((ushort)(p.data.Length - p.offset), 2);
            IFormatter formatter = new BinaryFormatter();
            formatter.Binder = new GroupInfoBinder();
            Stream stream = new MemoryStream(data);
            List<NetDog_Group> group = (List<NetDog_Group>)formatter.Deserialize(stream);
            stream.Close();
            if (EventOnGetGroupInfo_Request!=null)
            {
                EventOnGetGroupInfo_Request(group, new EventArgs());
            }
        }

        /// <summary>
        /// 服务器发来的数据只还原NetDog_Lib的类和基本类型
        /// </summary>
        public sealed class GroupInfoBinder : SerializationBinder
        {
            /// <summary>
            /// Resolves by type and assembly name without throwing; an unresolved or disallowed
            /// type raises SerializationException, which stops deserialization.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsAllowed(type))
                    throw new SerializationException("Type not allowed: " + typeName);
                return type;
            }

            /// <summary>
            /// Arrays are judged by element type. Generic types need every argument allowed, then
            /// their definition is checked. Types from NetDog_Group's assembly pass, as do
            /// primitives, any enum, string, decimal, DateTime, TimeSpan, Guid and
            /// System.Collections.Generic types from object's assembly. For example, List of
            /// NetDog_Group passes: the argument is in NetDog_Group's assembly and List is in that
            /// namespace.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type.IsGenericType)
                {
                    foreach (Type arg in type.GetGenericArguments())
                    {
                        if (!IsAllowed(arg))
                            return false;
                    }
                    type = type.GetGenericTypeDefinition();
                }
                if (type.Assembly == typeof(NetDog_Group).Assembly)
                    return true;
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(TimeSpan) || type == typeof(Guid)
                    || (type.Assembly == typeof(object).Assembly && type.Namespace == "System.Collections.Generic");
            }
        }

        public enum SESSION_STATE
        {
            CONNECTED,
            DISCONNECTED
        }
    }
}
