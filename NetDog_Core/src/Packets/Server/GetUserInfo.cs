/*
 * Bodyless request with ID 4, sent by NetDog_Client.getMyInfo.
 */
using NetDog_Lib;

namespace NetDog_Core.Packets.Server
{
    public class GetUserInfo : Packet
    {
        public GetUserInfo() : base()
        {
            data = new byte[2];
            this.ID = 4;
        }
    }
}
