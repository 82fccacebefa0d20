/*
 * Sends one message to a peer's listener on port 25005. It connects with up to three attempts 5
 * seconds apart, wraps the socket in NetIO in GATEWAY mode, sends the same 8-byte handshake packet
 * NetDog_Client uses, waits half a second, sends a SendMessage packet and shuts down the sending
 * side. Each call builds a new socket and an empty command table, so incoming packets have no
 * handlers.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using NetDog_Lib;
using System.IO;


namespace NetDog_Core
{
    public class NetDogSendMessage:Client
    {
        private Socket sock;
        public SESSION_STATE state;

        private Dictionary<ushort, Packet> commandTable;

        /// <summary>
        /// The first address used is kept here, and every later call sends to it whatever ip is
        /// passed.
        /// </summary>
        public string nowip = "";

        public void SendMessage(string ip ,string userid,byte[] message)
        {
            // Example: the first call with address A stores A; a later call with address B still
            // connects to A.
            if (nowip!="")
            {
                ip = nowip;
            }
            else
            {
                nowip = ip;
            }
            commandTable = new Dictionary<ushort, Packet>();
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            bool connected = false;
            // i runs 2, 1, 0, giving three attempts; at -1 the socket is closed and the method
            // returns, after about 15 seconds of waiting in the worst case.
            for (int i = 2; ; i--)
            {
                if (i < 0)
                {
                    Logger.ShowError("Cannot connect to the server,please check the configuration!");
                    sock.Close();
                    return;
                }
                try
                {
                    sock.Connect(new IPEndPoint(IPAddress.Parse(ip), 25005));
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

                netIO.FirstLevelLength = 4;
                Packet pingPkt = new Packet(8);
                pingPkt.data[7] = 16;
                netIO.SendPacket(pingPkt, true, true);
                // Pause between the handshake and the message packet.
                System.Threading.Thread.Sleep(500);

                Packet sendmes = new Packets.Server.SendMessage(message, userid);
                // The socket is not closed here; shutting down the send side lets the peer read to
                // the end and close.
                netIO.SendPacket(sendmes);
                // 发完就断开, 对方读完后关闭连接
                sock.Shutdown(SocketShutdown.Send);
            }
            catch (Exception e)
            {
                // Failures after connecting are logged only as a stack trace; state stays
                // CONNECTED.
                Logger.ShowWarning(e.StackTrace);
            }
        }

        public enum SESSION_STATE{
		CONNECTED,
		DISCONNECTED
	    }

    }
}
