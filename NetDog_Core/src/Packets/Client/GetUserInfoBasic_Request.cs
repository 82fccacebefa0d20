/*
 * Reply ID 4 for NetDog_Client; New supplies fresh instances, and Parse calls
 * OnGetUserInfoBasic_Request with this packet.
 */
using NetDog_Lib;

namespace NetDog_Core.Packets.Client
{
    public class GetUserInfoBasic_Request : Packet
    {
        public override Packet New()
        {
            return new GetUserInfoBasic_Request();
        }

        public override void Parse(NetDog_Lib.Client client)
        {
            ((NetDog_Client)client).OnGetUserInfoBasic_Request(this);
        }
    }
}
