/*
 * ID 5 on the message listener; Parse requires a NetDogMessageClient and calls its OnGet_Message.
 */
using NetDog_Lib;

namespace NetDog_Core.Packets.Client
{
    public class Get_Message : Packet
    {
        public override Packet New()
        {
            return new Get_Message();
        }

        public override void Parse(NetDog_Lib.Client client)
        {
            ((NetDogMessageClient)client).OnGet_Message(this);
        }
    }
}
