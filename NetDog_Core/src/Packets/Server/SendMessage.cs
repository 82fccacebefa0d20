/*
 * Message packet ID 5: two ID bytes followed by the raw message bytes, written from offset 2.
 */
using NetDog_Lib;

namespace NetDog_Core.Packets.Server
{
    public class SendMessage : Packet
    {
        public SendMessage(byte[] message , string userid)
            : base()
        {
            data = new byte[message.Length + 2];
            this.ID = 5;
            offset = 2;
            PutBytes(message);
        }

    }
}
