/*
 * Request ID 5 listing friend IDs: each is a 4-byte character count followed by its Global.Unicode
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NetDog_Lib;

namespace NetDog_Core.Packets.Server
{
    public class GetUserStats : Packet
    {
        public GetUserStats(string[] friendID)
            : base()
        {
            // The buffer starts with room for the ID and every length field (two IDs give 10
            // bytes), then grows by each string's byte size inside the loop.
            data = new byte[friendID.Length*4 + 2];
            this.ID = 5;
            offset = 2;
            byte[] newData, idBytes;
            foreach (string s in friendID)
            {
                PutInt(s.Length);
                idBytes = Global.Unicode.GetBytes(s);
                newData = new byte[data.Length + idBytes.Length];
                data.CopyTo(newData,0);
                data = newData;
                PutBytes(idBytes);
            }
        }
    }
}
