/*
 * Bodyless request with ID 30, sent by NetDog_Client.getGroupInfo.
 */
using NetDog_Lib;

namespace NetDog_Core.Packets.Server
{
    public class GetGorupInfo : Packet
    {
        public GetGorupInfo()
            : base()
        {
            data = new byte[2];
            this.ID = 30;
        }
    }
}
