/*
 * Reply ID 30; Parse passes the packet to NetDog_Client.OnGetGroupInfo_Request, which deserializes
 * the group list.
 */
using NetDog_Lib;

namespace NetDog_Core.Packets.Client
{
    public class GetGroupInfo_Request : Packet
    {
        public override Packet New()
        {
            return new GetGroupInfo_Request();
        }

        public override void Parse(NetDog_Lib.Client client)
        {
            ((NetDog_Client)client).OnGetGroupInfo_Request(this);
        }
    }
}
