/*
 * Reply ID 2 for NetDog_Client; Parse hands it to OnGetFriendList_Request, and the cast requires a
 * NetDog_Client.
 */
using NetDog_Lib;

namespace NetDog_Core.Packets.Client
{
    public class GetFriendList_Request : Packet
    {
        public override Packet New()
        {
            return new GetFriendList_Request();
        }

        public override void Parse(NetDog_Lib.Client client)
        {
            ((NetDog_Client)client).OnGetFriendList_Request(this);
        }
    }
}
