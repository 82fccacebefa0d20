/*
 * Singleton manager for the message listener, holding the connected NetDogMessageClient list and a
 * command table that maps ID 5 to Get_Message and is shared by every accepted client. NetworkLoop
 * accepts pending sockets and registers them, and disconnects remove them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Sockets;
using NetDog_Lib;
using NetDog_Core.Packets.Client;
using NetDog_Core.Packets;

namespace NetDog_Core
{
	public class NetDogMessage_ServerMananger : ClientManager
	{
		/// <summary>
		/// The instance is built by Nested's static initializer on first access.
		/// </summary>
		public static NetDogMessage_ServerMananger Instance
        {
            get { return Nested.instance; }
        }

        private List<NetDogMessageClient> clients;

        public List<NetDogMessageClient> Clients
        {
            get { return clients; }
        }

        private NetDogMessage_ServerMananger()
		{
            clients = new List<NetDogMessageClient>();
            commandTable = new Dictionary<ushort, Packet>();

            // The only incoming ID on this listener; other IDs have no handler here.
            commandTable.Add(5, new Get_Message());

			// thread synchronysation
			waitressQueue = new AutoResetEvent(true);
		}

		public override void NetworkLoop(int maxNewConnections)
		{
			// Pending is checked first, so AcceptSocket never waits; at most maxNewConnections are
			// accepted per call.
			for(int i= 0; i < maxNewConnections && listener.Pending(); i++)
			{
				Socket client = listener.AcceptSocket();

                Logger.ShowInfo("New client from: " + client.RemoteEndPoint.ToString());
				NetDogMessageClient netdog_Client = new NetDogMessageClient(client,commandTable);
                clients.Add(netdog_Client);
			}
		}

		public override void OnClientDisconnect(Client client_t)
		{
			// NetDogMessageClient.OnDisconnect also removes itself; List.Remove on an absent item
			// just returns false.
			clients.Remove((NetDogMessageClient) client_t);
		}

		private class Nested
		{
			/// <summary>
			/// An explicit static constructor stops the runtime from initializing the instance
			/// before Instance is first read.
			/// </summary>
			static Nested() {}
            internal static readonly NetDogMessage_ServerMananger instance = new NetDogMessage_ServerMananger();
		}
	}
}
