using NetDog_Lib;

namespace NetDog_Core.Packets.Client
{
    public class GetFriendList_Request : Packet
    {
        public override Packet New()
        {
            return new GetFriendList_Request();
        }

        public override void Parse(Client client)
        {
            ((NetDog_Client)client).OnGetFriendList_Request(this);
        }
    }
}
