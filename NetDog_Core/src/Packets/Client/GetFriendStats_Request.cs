/*
 * Reply ID 5 in NetDog_Client's table; New gives NetIO a fresh instance, and Parse calls
 * OnGetFriendStats_Request.
 */
using NetDog_Lib;

namespace NetDog_Core.Packets.Client
{
    public class GetFriendStats_Request : Packet
    {
        public override Packet New()
        {
            return new GetFriendStats_Request();
        }

        public override void Parse(NetDog_Lib.Client client)
        {
            ((NetDog_Client)client).OnGetFriendStats_Request(this);
        }
    }
}
