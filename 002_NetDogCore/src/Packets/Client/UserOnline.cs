using NetDog_Lib;

namespace NetDog_Core.Packets.Client
{
    public class UserOnline : Packet
    {
        public override Packet New()
        {
            return new UserOnline();
        }

        public override void Parse(Client client)
        {
            ((NetDog_Client)client).OnUserOnline(this);
        }
    }
}
