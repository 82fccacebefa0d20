/*
 * Checks IPMsg_ClientMananger against UDP sockets bound to loopback addresses, which play other
 * LAN users and exchange GBK text packets of the form version:packet
 * number:user:host:command:extra. One manager, created lazily by whichever test runs first, is
 * shared by all the tests. Its three events feed one blocking queue, which Next drains until an
 * event of the wanted kind from the wanted IP appears. Saved addresses are checked by reading the
 * IPFileManager file back with BinaryFormatter.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using NetDog_Ipmsg;
using NetDog_Lib;
using Xunit;

namespace NetDog.Tests
{
    // LAN chat and the saved addresses: IPMsg_ClientMananger as MainWindow and UserConfig use it;
    // UDP sockets on loopback addresses play the other users.
    public class IpmsgTests
    {
        private static readonly BlockingCollection<object[]> events = new BlockingCollection<object[]>();
        private static Socket broadcastPeer, savedPeer;
        /// <summary>
        /// Order matters here. Code pages are registered before any GBK use, and the saved-address
        /// file is deleted so that it holds only 127.0.0.4. The broadcast address, peers, handlers,
        /// saved IP and nickname are all set before StartNetwork, so its entry announcements wait
        /// in the two peers' receive buffers whichever test reads them.
        /// </summary>
        private static readonly Lazy<IPMsg_ClientMananger> manager = new Lazy<IPMsg_ClientMananger>(() =>
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            File.Delete(IPFileManager.FileName);
            Environment.SetEnvironmentVariable("NETDOG_BROADCAST", "127.0.0.3");
            broadcastPeer = Peer("127.0.0.3", Definitions.IPMSG_DEFAULT_PORT);
            savedPeer = Peer("127.0.0.4", Definitions.IPMSG_DEFAULT_PORT);
            IPMsg_ClientMananger m = Singleton<IPMsg_ClientMananger>.Instance;
            m.GetOnlineConut += (n, c) => events.Add(new object[] { "entry", n, c });
            m.FriendsExit += (n, c) => events.Add(new object[] { "exit", n, c });
            m.GetMessage += (ip, text, c) => events.Add(new object[] { "message", ip, text, c });
            m.ifm.AddIP("127.0.0.4");
            Singleton<Configuration>.Instance.User_NickName = "网狗用户";
            m.StartNetwork();
            return m;
        });

        private static Encoding Gbk { get { return Encoding.GetEncoding("GBK"); } }

        private static Socket Peer(string ip, int port)
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            s.Bind(new IPEndPoint(IPAddress.Parse(ip), port));
            s.ReceiveTimeout = 5000;
            return s;
        }

        private static void Send(Socket peer, string packet)
        {
            peer.SendTo(Gbk.GetBytes(packet), new IPEndPoint(IPAddress.Loopback, Definitions.IPMSG_DEFAULT_PORT));
        }

        private static string[] Receive(Socket peer)
        {
            byte[] buffer = new byte[65536];
            int n = peer.Receive(buffer);
            // The split stops at six parts so that the extra field keeps any colons:
            // "1:100:lisi:PC1:1:李四\0二班" gives [4] = "1" and [5] = "李四\0二班".
            return Gbk.GetString(buffer, 0, n).Split(new char[] { ':' }, 6);
        }

        private static object[] Next(string kind, string ip)
        {
            object[] e;
            // Events that do not match are dropped. Five seconds with no event at all ends in
            // TimeoutException.
            while (events.TryTake(out e, 5000))
            {
                IpMsg_Client c = (IpMsg_Client)e[e.Length - 1];
                if ((string)e[0] == kind && c.IP == ip)
                    return e;
            }
            throw new TimeoutException(kind + " from " + ip);
        }

        [Fact]
        public void UserEntersChatsBothWaysAndLeaves()
        {
            IPMsg_ClientMananger m = manager.Value;
            Socket peer = Peer("127.0.0.5", 0);

            // Command 1 is the IPMsg entry broadcast, and the manager replies with command 3, the
            // entry answer, whose extra field is its nickname and a NUL.
            Send(peer, "1:100:lisi:PC1:1:李四\0二班");
            IpMsg_Client lisi = (IpMsg_Client)Next("entry", "127.0.0.5")[2];
            Assert.Equal("李四", lisi.User_NickName);
            Assert.False(lisi.IsFerQ);
            Assert.Contains(lisi, m.Clients);
            string[] answer = Receive(peer);
            Assert.Equal("3", answer[4]);
            Assert.Equal("网狗用户\0", answer[5]);

            // 288 is SENDMSG (0x20) with SENDCHECKOPT (0x100), so the manager acknowledges with
            // RECVMSG (33), whose extra field is the packet number 101.
            Send(peer, "1:101:lisi:PC1:288:你好，网狗");
            object[] got = Next("message", "127.0.0.5");
            Assert.Equal("你好，网狗", got[2]);
            Assert.Equal("你好，网狗", Assert.Single(lisi.Message).Message);
            Assert.False(lisi.IsAd);
            answer = Receive(peer);
            Assert.Equal(new[] { "33", "101" }, new[] { answer[4], answer[5] });

            m.SendMessage("127.0.0.5", "收到，谢谢");
            answer = Receive(peer);
            // GET_MODE drops the option bits, so the command matches SENDMSG whatever options the
            // manager adds.
            Assert.Equal(Definitions.IPMSG_SENDMSG, Definitions.GET_MODE(uint.Parse(answer[4])));
            Assert.Equal("收到，谢谢", answer[5]);

            Send(peer, "1:102:lisi:PC1:2:李四");
            Assert.Same(lisi, Next("exit", "127.0.0.5")[2]);
            Assert.DoesNotContain(lisi, m.Clients);
        }

        [Fact]
        public void FeiQVersionSetsIsFerQAndBroadcastMessageSetsIsAd()
        {
            // Reading Value only ensures that the shared manager exists and has started.
            manager.Value.GetHashCode();
            Socket peer = Peer("127.0.0.6", 0);
            Send(peer, "1_lbt4_0#128#000C29000000#0#0#0:200:wang:PC2:3:王五");
            IpMsg_Client wang = (IpMsg_Client)Next("entry", "127.0.0.6")[2];
            Assert.True(wang.IsFerQ);
            // This version field made IsFerQ true above, and the broadcast option on the message
            // is what sets IsAd.
            Send(peer, "1_lbt4_0#128#000C29000000#0#0#0:201:wang:PC2:" + (Definitions.IPMSG_SENDMSG | Definitions.IPMSG_BROADCASTOPT) + ":全体注意");
            Next("message", "127.0.0.6");
            Assert.True(wang.IsAd);
        }

        [Fact]
        public void StartAnnouncesToBroadcastAndSavedAddresses()
        {
            IPMsg_ClientMananger m = manager.Value;
            foreach (Socket peer in new[] { broadcastPeer, savedPeer })
            {
                string[] entry = Receive(peer);
                Assert.Equal("1", entry[4]);
                Assert.Equal("网狗用户\0", entry[5]);
            }
            // AddIP and DelIP rewrite the file as well as the in-memory list ifm.ip.IP.
            Assert.Equal(new[] { "127.0.0.4" }, Saved());
            m.ifm.AddIP("127.0.0.7");
            m.ifm.DelIP("127.0.0.4");
            Assert.Equal(new[] { "127.0.0.7" }, Saved());
            Assert.Equal(new[] { "127.0.0.7" }, m.ifm.ip.IP);
        }

        private static string[] Saved()
        {
            using (Stream s = File.OpenRead(IPFileManager.FileName))
                return ((IPList)new BinaryFormatter().Deserialize(s)).IP.ToArray();
        }
    }
}
