/*
 * SetMode starts a background thread that reads length-prefixed frames and hands each frame to a
 * fresh packet from the command table, chosen by its 2-byte ID. When a read fails or the peer
 * closes, the thread closes the socket and calls the client's OnDisconnect. SendPacket writes the
 * header and body under a lock. In ATTACHED mode the first 8 bytes read are skipped as the
 * greeting; in GATEWAY mode, sending the greeting is what calls OnConnect. Nothing is read until
 * SetMode is called.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace NetDog_Lib
{
    /// <summary>
    /// 连接的收发: 先是8字节的握手, 之后每一帧是FirstLevelLength字节的长度加上包的内容.
    /// 收到的帧按ID交给命令表里的包处理.
    /// </summary>
    public class NetIO
    {
        public enum Mode
        {
            GATEWAY,
            ATTACHED
        }

        public Socket sock;
        /// <summary>
        /// The header size in bytes, used by both sending and reading, so both ends must agree on
        /// it.
        /// </summary>
        public int FirstLevelLength = 4;

        private Dictionary<ushort, Packet> commandTable;
        private Client client;
        private Mode mode;
        private object sendLock = new object();

        public NetIO(Socket sock, Dictionary<ushort, Packet> commandTable, Client client)
        {
            this.sock = sock;
            this.commandTable = commandTable;
            this.client = client;
        }

        public void SetMode(Mode mode)
        {
            this.mode = mode;
            // Each call starts another reader thread on the same socket.
            Thread t = new Thread(ReadLoop);
            t.IsBackground = true;
            t.Start();
        }

        public void SendPacket(Packet pkt)
        {
            SendPacket(pkt, false, false);
        }

        /// <summary>
        /// raw: 不加长度直接发送; greeting: 这是握手包, 网关端发出后即算连上
        /// </summary>
        public void SendPacket(Packet pkt, bool raw, bool greeting)
        {
            lock (sendLock)
            {
                if (!raw)
                {
                    byte[] head = new byte[FirstLevelLength];
                    for (int i = 0; i < FirstLevelLength; i++)
                        head[i] = (byte)(pkt.data.Length >> (8 * i));
                    sock.Send(head);
                }
                // Header and body are sent under one lock, so another thread's frame cannot land
                // between them.
                sock.Send(pkt.data);
            }
            // OnConnect runs outside the lock, after the greeting bytes have been handed to the
            // socket.
            if (greeting && mode == Mode.GATEWAY)
                client.OnConnect();
        }

        private void ReadLoop()
        {
            try
            {
                // The attached side skips the 8-byte greeting before reading frames.
                if (mode == Mode.ATTACHED)
                    Receive(8);
                while (true)
                {
                    byte[] head = Receive(FirstLevelLength);
                    int length = 0;
                    for (int i = 0; i < FirstLevelLength; i++)
                        length |= head[i] << (8 * i);
                    byte[] frame = Receive(length);
                    ushort id = BitConverter.ToUInt16(frame, 0);
                    if (!commandTable.ContainsKey(id))
                    {
                        Logger.ShowWarning("Unknown packet: " + id);
                        // The whole frame has already been read, so skipping an unknown ID keeps
                        // the stream aligned.
                        continue;
                    }
                    // A fresh instance for each frame, so handlers don't share parse state. Offset
                    // 2 starts reading just after the ID.
                    Packet pkt = commandTable[id].New();
                    pkt.data = frame;
                    pkt.offset = 2;
                    try
                    {
                        // Handler errors are logged and keep the connection open, unlike read
                        // errors.
                        pkt.Parse(client);
                    }
                    catch (Exception e)
                    {
                        Logger.ShowError(e.ToString());
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached on any read failure, including the peer closing. OnDisconnect runs on this
            // reader thread.
            sock.Close();
            client.OnDisconnect();
        }

        private byte[] Receive(int count)
        {
            byte[] buffer = new byte[count];
            int got = 0;
            while (got < count)
            {
                int n = sock.Receive(buffer, got, count - got, SocketFlags.None);
                // Receive returns 0 when the peer closes. Turning that into an exception sends the
                // loop to the disconnect path.
                if (n == 0)
                    throw new SocketException((int)SocketError.ConnectionReset);
                got += n;
            }
            return buffer;
        }
    }
}
