/*
 * Runs an IPMSG peer over UDP. StartNetwork binds the socket, starts a background receive thread,
 * and announces this user by broadcast and to each saved address. Each datagram is decoded as GBK
 * and split into six fields. Entry and message packets register unknown senders, exit packets
 * remove them, entry packets get an answer, and messages are stored, acknowledged on request and
 * reported through GetMessage. Clients is shared with the UI, and every access here takes
 * lock(Clients). All events are raised on the receive thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NetDog_Lib;
using def = NetDog_Ipmsg.Definitions;

namespace NetDog_Ipmsg
{
    /// <summary>
    /// IPMSG(飞鸽传书/飞秋)的局域网聊天: UDP 2425, 报文"1:包号:用户:主机:命令:附加", GBK编码
    /// </summary>
    public class IPMsg_ClientMananger
    {
        public event IPMsg_General GetMessage;
        public event IPMsg_General_Entry GetOnlineConut;
        public event IPMsg_General_Exit FriendsExit;

        public IPFileManager ifm = new IPFileManager();
        /// <summary>
        /// 现在在线的用户
        /// </summary>
        public List<IpMsg_Client> Clients = new List<IpMsg_Client>();

        private static Encoding gbk;
        private Socket sock;
        /// <summary>
        /// Seeded from the low 24 bits of the tick count. Send increments it atomically before use,
        /// so the first packet carries the seed plus 1.
        /// </summary>
        private int packetNo = Environment.TickCount & 0xffffff;

        static IPMsg_ClientMananger()
        {
            // GBK is not among .NET's default encodings; registering the code-pages provider makes
            // GetEncoding("GBK") work.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            gbk = Encoding.GetEncoding("GBK");
        }

        public void StartNetwork()
        {
            try
            {
                sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // ReuseAddress allows binding the port while another socket holds it.
                // EnableBroadcast is needed to send to the broadcast address.
                sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                sock.EnableBroadcast = true;
                sock.Bind(new IPEndPoint(IPAddress.Any, def.IPMSG_DEFAULT_PORT));
            }
            catch (SocketException e)
            {
                Logger.ShowError("IPMSG cannot listen on port " + def.IPMSG_DEFAULT_PORT + ": " + e.Message);
                // On failure there is no receive thread and no announcement.
                return;
            }
            Thread t = new Thread(ReceiveLoop);
            // A background thread, so it does not keep the process alive.
            t.IsBackground = true;
            t.Start();
            // NETDOG_BROADCAST overrides the announcement target; it must parse as an IP address
            // or Parse throws.
            string broadcast = Environment.GetEnvironmentVariable("NETDOG_BROADCAST") ?? "255.255.255.255";
            Send(new IPEndPoint(IPAddress.Parse(broadcast), def.IPMSG_DEFAULT_PORT), def.IPMSG_BR_ENTRY, Entry());
            // Each address saved in ip.dog also gets the entry packet directly.
            foreach (string address in ifm.ip.IP)
                Send(new IPEndPoint(IPAddress.Parse(address), def.IPMSG_DEFAULT_PORT), def.IPMSG_BR_ENTRY, Entry());
        }

        public void SendMessage(string ip, string text)
        {
            IpMsg_Client client = Find(ip);
            // A known client is sent to the endpoint it last used, whose port may differ from
            // 2425. An unknown IP gets the default port.
            IPEndPoint to = client != null ? client.EndPoint : new IPEndPoint(IPAddress.Parse(ip), def.IPMSG_DEFAULT_PORT);
            // SENDCHECKOPT asks the peer to reply with RECVMSG.
            Send(to, def.IPMSG_SENDMSG | def.IPMSG_SENDCHECKOPT, text);
        }

        private string Entry()
        {
            // The trailing NUL ends the nickname; Handle keeps only the text before the first NUL.
            return Singleton<Configuration>.Instance.User_NickName + "\0";
        }

        private IpMsg_Client Find(string ip)
        {
            lock (Clients)
                return Clients.Find(c => c.IP == ip);
        }

        private void Send(IPEndPoint to, uint command, string extra)
        {
            // The command is written in decimal. A checked message with packet number 1001 is sent
            // as 1:1001:user:host:288:hello.
            string packet = def.IPMSG_VERSION + ":" + Interlocked.Increment(ref packetNo) + ":" + Environment.UserName + ":"
                + Environment.MachineName + ":" + command + ":" + extra;
            try
            {
                sock.SendTo(gbk.GetBytes(packet), to);
            }
            catch (SocketException e)
            {
                // Send failures are logged and not thrown.
                Logger.ShowWarning("IPMSG send to " + to + ": " + e.Message);
            }
        }

        private void ReceiveLoop()
        {
            // 64 KiB holds any UDP datagram.
            byte[] buffer = new byte[65536];
            while (true)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    length = sock.ReceiveFrom(buffer, ref from);
                }
                catch (SocketException)
                {
                    // Any receive error is skipped and the loop reads again.
                    continue;
                }
                try
                {
                    // The limit of 6 keeps colons inside the message text in the last field.
                    Handle((IPEndPoint)from, gbk.GetString(buffer, 0, length).Split(new char[] { ':' }, 6));
                }
                catch (Exception e)
                {
                    // Errors such as a non-numeric command field are logged and the packet is
                    // dropped.
                    Logger.ShowWarning("IPMSG bad packet from " + from + ": " + e.Message);
                }
            }
        }

        private void Handle(IPEndPoint from, string[] part)
        {
            // Packets with fewer than six fields are dropped.
            if (part.Length < 6)
                return;
            uint command = uint.Parse(part[4]);
            string extra = part[5].Split('\0')[0];
            string ip = from.Address.ToString();
            IpMsg_Client client = Find(ip);
            uint mode = def.GET_MODE(command);

            // An exit from an unknown sender is ignored. Otherwise FriendsExit receives 1 and the
            // removed client.
            if (mode == def.IPMSG_BR_EXIT)
            {
                if (client == null)
                    return;
                lock (Clients)
                    Clients.Remove(client);
                if (FriendsExit != null)
                    FriendsExit(1, client);
                return;
            }
            // All other commands, including RECVMSG acknowledgements, are ignored.
            if (mode != def.IPMSG_BR_ENTRY && mode != def.IPMSG_ANSENTRY && mode != def.IPMSG_SENDMSG)
                return;
            if (client == null)
            {
                client = new IpMsg_Client();
                client.IP = ip;
                client.IsFerQ = part[0].StartsWith("1_lbt");
                // Entry packets with non-empty extra text supply the nickname. A first contact by
                // message, or empty extra text, falls back to the user name in field 2.
                client.User_NickName = mode != def.IPMSG_SENDMSG && extra != "" ? extra : part[2];
                client.EndPoint = from;
                lock (Clients)
                    Clients.Add(client);
                if (GetOnlineConut != null)
                    GetOnlineConut(1, client);
            }
            // Refreshed on every accepted packet, so replies follow the peer's latest port.
            client.EndPoint = from;
            if (mode == def.IPMSG_BR_ENTRY)
            {
                // Only BR_ENTRY gets an ANSENTRY reply. If ANSENTRY were answered too, two peers
                // running this code would keep answering each other.
                Send(from, def.IPMSG_ANSENTRY, Entry());
            }
            else if (mode == def.IPMSG_SENDMSG)
            {
                if ((command & def.IPMSG_SENDCHECKOPT) != 0)
                    Send(from, def.IPMSG_RECVMSG, part[1]);
                if ((command & def.IPMSG_BROADCASTOPT) != 0)
                    client.IsAd = true;
                MessageInfo info = new MessageInfo();
                info.Message = extra;
                info.MessageTime = DateTime.Now;
                client.Message.Add(info);
                if (GetMessage != null)
                    GetMessage(ip, extra, client);
            }
        }
    }
}
