/*
 * Reply ID 1; Parse forwards it to NetDog_Client.OnLogin_Request, which reads the result byte.
 */
using NetDog_Lib;

namespace NetDog_Core.Packets.Client
{
    public class Login_Request : Packet
    {
        public override Packet New()
        {
            return new Login_Request();
        }

        public override void Parse(NetDog_Lib.Client client)
        {
            ((NetDog_Client)client).OnLogin_Request(this);
        }
    }
}
