/*
 * Two bodyless requests whose 2-byte buffer holds only the ID: 2 asks for the friend list and 3
 * for basic user info.
 */
using NetDog_Lib;

namespace NetDog_Core.Packets.Server
{
    public class GetFriendList : Packet
    {
        public GetFriendList() 
            : base()
        {
            data = new byte[2];
            this.ID = 2;
        }
    }

    public class GetUserInfoBasic : Packet
    {
        public GetUserInfoBasic()
            : base()
        {
            data = new byte[2];
            this.ID = 3;
        }
    }
}
