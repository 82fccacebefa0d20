/*
 * Two NetIO endpoints over a loopback TCP pair are checked: a greeting sent from the gateway side,
 * frames dispatched by ID on the attached side, and a closed socket reported as a disconnect.
 * Recorder and Echo push each callback and each parsed ID-7 frame as a string into a
 * BlockingCollection, so the test waits for each event in turn with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using NetDog_Lib;
using Xunit;

namespace NetDog.Tests
{
    // The frames, greeting and dispatch that every NetDog connection rests on.
    public class NetIOTests
    {
        private class Recorder : Client
        {
            public BlockingCollection<string> Events = new BlockingCollection<string>();
            public override void OnConnect() { Events.Add("connect"); }
            public override void OnDisconnect() { Events.Add("disconnect"); }
        }

        private class Echo : Packet
        {
            public override Packet New() { return new Echo(); }
            /// <summary>
            /// Reads back the int that Text wrote and uses it as the string's fixed size; for
            /// "second" that size is 6.
            /// </summary>
            public override void Parse(Client client)
            {
                ((Recorder)client).Events.Add(ID + ":" + GetStringFixedSize((ushort)GetInt()));
            }
        }

        /// <summary>
        /// Writes an int holding text.Length, which is a character count rather than an encoded
        /// byte count, then the encoded text; the packet's capacity is the encoded length plus six.
        /// </summary>
        private static Packet Text(ushort id, string text)
        {
            byte[] bytes = Global.Unicode.GetBytes(text);
            Packet p = new Packet(6 + bytes.Length);
            p.ID = id;
            p.PutInt(text.Length);
            p.PutBytes(bytes);
            return p;
        }

        [Fact]
        public void AttachedSideSkipsGreetingAndUnknownIdsAndSeesThePeerGo()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Socket gatewaySock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            gatewaySock.Connect((IPEndPoint)listener.LocalEndpoint);
            Socket attachedSock = listener.AcceptSocket();

            Recorder gateway = new Recorder();
            gateway.netIO = new NetIO(gatewaySock, new Dictionary<ushort, Packet>(), gateway);
            gateway.netIO.SetMode(NetIO.Mode.GATEWAY);
            Recorder attached = new Recorder();
            attached.netIO = new NetIO(attachedSock, new Dictionary<ushort, Packet> { { 7, new Echo() } }, attached);
            attached.netIO.SetMode(NetIO.Mode.ATTACHED);

            string ev;
            Packet greeting = new Packet(8);
            greeting.data[7] = 16;
            // Only the gateway raises "connect" here; the first event the attached side records is
            // an echo below.
            gateway.netIO.SendPacket(greeting, true, true);
            Assert.True(gateway.Events.TryTake(out ev, 5000));
            Assert.Equal("connect", ev);

            // ID 9 has no handler on the attached side, yet the next event it records is the first
            // ID-7 echo, so this frame is passed over without breaking the stream.
            gateway.netIO.SendPacket(Text(9, "无人处理"));
            gateway.netIO.SendPacket(Text(7, "第一帧"));
            gateway.netIO.SendPacket(Text(7, "second"));
            Assert.True(attached.Events.TryTake(out ev, 5000));
            Assert.Equal("7:第一帧", ev);
            Assert.True(attached.Events.TryTake(out ev, 5000));
            Assert.Equal("7:second", ev);

            gatewaySock.Close();
            Assert.True(attached.Events.TryTake(out ev, 5000));
            Assert.Equal("disconnect", ev);
            listener.Stop();
        }
    }
}
