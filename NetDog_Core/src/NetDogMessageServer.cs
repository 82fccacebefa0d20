/*
 * Runs the message listener on port 25005: it starts the manager and binds, then loops forever
 * accepting up to 10 connections per pass with a 1 ms sleep. If binding fails it logs, waits 20
 * seconds and returns. ThreedStart runs this on a background thread.
 */
using System.Threading;
using NetDog_Lib;
using NetDog_Core.Packets.Client;

namespace NetDog_Core
{
	public class NetDogMessageServer
	{
		public void Start()
		{
            NetDogMessage_ServerMananger.Instance.Start();
            bool network = NetDogMessage_ServerMananger.Instance.StartNetwork(25005);
            if (!network)
			{
                Logger.ShowError("cannot listen on port: " +  25005);
				Logger.ShowInfo("Shutting down in 20sec.");
				Thread.Sleep(20000);
				return;
			}            
			while(true)
			{
                // The manager checks Pending before accepting, so this pass does not block when no
                // one is connecting.
                NetDogMessage_ServerMananger.Instance.NetworkLoop(10);
				Thread.Sleep(1);
			}
		}

		public void ThreedStart()
		{
			Thread thx = new Thread(Start);
			thx.IsBackground = true;
			thx.Start();
		}
	}
}
