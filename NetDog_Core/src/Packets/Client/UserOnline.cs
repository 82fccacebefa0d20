/*
 * Reply ID 11; Parse calls NetDog_Client.OnUserOnline, which reads the user id and message.
 */
using NetDog_Lib;

namespace NetDog_Core.Packets.Client
{
    public class UserOnline : Packet
    {
        public override Packet New()
        {
            return new UserOnline();
        }

        public override void Parse(NetDog_Lib.Client client)
        {
            ((NetDog_Client)client).OnUserOnline(this);
        }
    }
}
