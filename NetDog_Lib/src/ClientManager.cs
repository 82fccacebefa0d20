/*
 * Base class for a TCP server. StartNetwork opens a listener on all interfaces and reports success
 * as a bool. Accepting connections, handling packets per command and handling disconnects are left
 * to subclasses, through the virtual members and protected fields.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace NetDog_Lib
{
    /// <summary>
    /// 服务端: 监听端口, 由子类在NetworkLoop里接收新连接
    /// </summary>
    public class ClientManager
    {
        protected Dictionary<ushort, Packet> commandTable;
        protected AutoResetEvent waitressQueue;
        protected TcpListener listener;

        public void Start()
        {
            // Only logs the name of the runtime type.
            Logger.ShowInfo("Starting " + GetType().Name);
        }

        public bool StartNetwork(int port)
        {
            try
            {
                // Any failure, such as the port already being in use, is logged and returned as
                // false instead of thrown.
                listener = new TcpListener(IPAddress.Any, port);
                listener.Start();
                Logger.ShowInfo("Listening on port: " + port);
                return true;
            }
            catch (Exception e)
            {
                Logger.ShowError(e.Message);
                return false;
            }
        }

        public virtual void NetworkLoop(int maxNewConnections)
        {
        }

        public virtual void OnClientDisconnect(Client client)
        {
        }
    }
}
