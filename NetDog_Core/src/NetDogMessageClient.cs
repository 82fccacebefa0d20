/*
 * Wraps each socket accepted by the message listener in NetIO in ATTACHED mode with the manager's
 * shared command table. It removes itself from the manager's list on disconnect and turns
 * Get_Message packets into Message objects raised through one static event.
 */
using System;
using NetDog_Core.Packets.Client;
using System.Net.Sockets;
using System.Text;
using NetDog_Lib;
using System.Collections.Generic;


namespace NetDog_Core
{
	public class NetDogMessageClient : Client
	{
        /// <summary>
        /// Static, so one subscriber receives messages from every connection; the Message is passed
        /// as the sender argument.
        /// </summary>
        public static event EventHandler EventOnGet_Message;
        

		public NetDogMessageClient(Socket mSock, Dictionary<ushort, Packet> mCommandTable)
		{
			netIO = new NetIO(mSock, mCommandTable, this);
			netIO.SetMode(NetIO.Mode.ATTACHED);

			if(netIO.sock.Connected)
				OnConnect();
		}

		public override void OnConnect()
		{
		}

		public override void OnDisconnect()
		{
			if(NetDogMessage_ServerMananger.Instance.Clients.Contains(this))
				NetDogMessage_ServerMananger.Instance.Clients.Remove(this);
		}

        internal void OnGet_Message(Get_Message p)
        {
            if (EventOnGet_Message!=null)
            {
                // Offset 2 skips the two ID bytes; the rest of the buffer is the message body.
                p.offset = 2;

                Message msg = new Message();
                msg.message = p.GetBytes((ushort) (p.data.Length-p.offset), 2);
                // Keeps the text before the first ':' of the remote endpoint as the sender
                // address.
                msg.ip =netIO.sock.RemoteEndPoint.ToString().Split(':')[0];
                EventOnGet_Message(msg, new EventArgs());
            }
            
        }
	}

    public class Message
    {
        public byte[] message;
        public string ip;
        /// <summary>
        /// Stamped when the Message is built, that is, on receipt.
        /// </summary>
        public System.DateTime time = DateTime.Now;
    }
}
