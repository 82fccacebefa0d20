// Stand-in for the NetDog server (port 25001), for running and testing NetDog without it. Built on
// NetDog_Lib: each connection is a NetIO on the ATTACHED side. Users, friends and groups come from
// users.json beside it; online state and IPs come from the live sessions. It answers Login (1),
// GetUserInfo (4), GetFriendList (2), GetUserStats (5) and GetGorupInfo (30) in the layouts that
// NetDog_Client reads, and pushes UserOnline (11) to the online friends of a user who logs in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.Json;
using System.Threading;
using NetDog_Lib;

namespace NetDogServer
{
    public class ServerManager : ClientManager
    {
        private JsonElement data;
        private List<Session> sessions = new List<Session>();

        public static void Main(string[] args)
        {
            IPAddress address = IPAddress.Parse(args.Length > 0 ? args[0] : "0.0.0.0");
            new ServerManager(address, Path.Combine(AppContext.BaseDirectory, "users.json"));
            Thread.Sleep(Timeout.Infinite);
        }

        public ServerManager(IPAddress address, string dataFile)
        {
            data = JsonDocument.Parse(File.ReadAllText(dataFile)).RootElement;
            commandTable = new Dictionary<ushort, Packet>();
            foreach (ushort id in new ushort[] { 1, 2, 4, 5, 30 })
                commandTable.Add(id, new Request());
            Start();
            listener = new TcpListener(address, 25001);
            listener.Start();
            Logger.ShowInfo("NetDog server stand-in on " + address + ":25001");
            Thread t = new Thread(() => { while (true) { NetworkLoop(10); Thread.Sleep(1); } });
            t.IsBackground = true;
            t.Start();
        }

        public override void NetworkLoop(int maxNewConnections)
        {
            for (int i = 0; i < maxNewConnections && listener.Pending(); i++)
                new Session(this, listener.AcceptSocket(), commandTable);
        }

        public override void OnClientDisconnect(Client client)
        {
            lock (sessions)
                sessions.Remove((Session)client);
        }

        private JsonElement User(string userID)
        {
            return data.GetProperty("users").EnumerateArray().FirstOrDefault(u => u.GetProperty("UserID").GetString() == userID);
        }

        private string[] Friends(string userID)
        {
            return User(userID).GetProperty("friends").EnumerateArray().Select(f => f.GetString()).ToArray();
        }

        private Session Online(string userID)
        {
            lock (sessions)
                return sessions.LastOrDefault(s => s.UserID == userID);
        }

        internal void Handle(Session session, Packet p)
        {
            if (p.ID == 1)
            {
                int nameLength = p.GetInt();
                int passLength = p.GetInt();
                string name = p.GetStringFixedSize((ushort)nameLength);
                string pass = p.GetStringFixedSize((ushort)passLength);
                JsonElement user = User(name);
                bool ok = user.ValueKind != JsonValueKind.Undefined && user.GetProperty("password").GetString() == pass;
                Packet answer = new Packet(3);
                answer.ID = 1;
                answer.data[2] = (byte)(ok ? 1 : 0);
                if (ok)
                {
                    session.UserID = name;
                    lock (sessions)
                        sessions.Add(session);
                    foreach (string friend in Friends(name))
                        lock (sessions)
                            foreach (Session s in sessions.Where(s => s.UserID == friend))
                                s.netIO.SendPacket(UserOnline(name, session.IP));
                }
                session.netIO.SendPacket(answer);
                return;
            }
            if (session.UserID == null)
                return;
            switch (p.ID)
            {
                case 4:
                    session.netIO.SendPacket(WithLength(4, Serialize(Info(new NetDog_UserInfo(), session.UserID))));
                    break;
                case 2:
                    List<NetDog_UserInfo_Basic> friends = new List<NetDog_UserInfo_Basic>();
                    foreach (string friend in Friends(session.UserID))
                    {
                        NetDog_UserInfo_Basic info = (NetDog_UserInfo_Basic)Info(new NetDog_UserInfo_Basic(), friend);
                        Session online = Online(friend);
                        info.IsOnline = online != null;
                        info.userip = online == null ? null : online.IP;
                        friends.Add(info);
                    }
                    session.netIO.SendPacket(WithLength(2, Serialize(friends)));
                    break;
                case 5:
                    List<Friend_stats> stats = new List<Friend_stats>();
                    while (p.offset < p.data.Length)
                    {
                        Session online = Online(p.GetStringFixedSize((ushort)p.GetInt()));
                        if (online != null)
                            stats.Add(new Friend_stats { userID = online.UserID, ip = online.IP, stats = "在线" });
                    }
                    session.netIO.SendPacket(WithLength(5, Serialize(stats)));
                    break;
                case 30:
                    List<NetDog_Group> groups = new List<NetDog_Group>();
                    foreach (JsonElement g in data.GetProperty("groups").EnumerateArray())
                    {
                        List<string> members = g.GetProperty("Members").EnumerateArray().Select(m => m.GetString()).ToList();
                        if (members.Contains(session.UserID))
                            groups.Add(new NetDog_Group { GroupName = g.GetProperty("GroupName").GetString(), Members = members });
                    }
                    byte[] bytes = Serialize(groups);
                    Packet answer = new Packet(2 + bytes.Length);
                    answer.ID = 30;
                    answer.PutBytes(bytes);
                    session.netIO.SendPacket(answer);
                    break;
            }
        }

        private NetDog_UserInfo Info(NetDog_UserInfo info, string userID)
        {
            JsonElement user = User(userID);
            info.UserID = userID;
            info.NickName = user.GetProperty("NickName").GetString();
            info.Signature = user.GetProperty("Signature").GetString();
            return info;
        }

        private static Packet UserOnline(string userID, string ip)
        {
            Packet p = new Packet(10 + 2 * (userID.Length + ip.Length));
            p.ID = 11;
            p.PutInt(userID.Length);
            p.PutBytes(Global.Unicode.GetBytes(userID));
            p.PutInt(ip.Length);
            p.PutBytes(Global.Unicode.GetBytes(ip));
            return p;
        }

        private static Packet WithLength(ushort id, byte[] bytes)
        {
            Packet p = new Packet(6 + bytes.Length);
            p.ID = id;
            p.PutInt(bytes.Length);
            p.PutBytes(bytes);
            return p;
        }

        private static byte[] Serialize(object o)
        {
            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, o);
            return stream.ToArray();
        }
    }

    public class Session : Client
    {
        public string UserID;
        public string IP;
        private ServerManager manager;

        public Session(ServerManager manager, Socket sock, Dictionary<ushort, Packet> commandTable)
        {
            this.manager = manager;
            IP = ((IPEndPoint)sock.RemoteEndPoint).Address.ToString();
            netIO = new NetIO(sock, commandTable, this);
            netIO.SetMode(NetIO.Mode.ATTACHED);
        }

        public override void OnDisconnect()
        {
            manager.OnClientDisconnect(this);
        }

        internal void Handle(Packet p)
        {
            manager.Handle(this, p);
        }
    }

    public class Request : Packet
    {
        public override Packet New()
        {
            return new Request();
        }

        public override void Parse(Client client)
        {
            ((Session)client).Handle(this);
        }
    }
}
