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
            data = new byte[friendID.Length*4 + 2];
            this.ID = 5;
            offset = 2;
            byte[] buff, buff1;
            foreach (string s in friendID)
            {
                PutInt(s.Length);
                buff1 = Global.Unicode.GetBytes(s);
                buff = new byte[data.Length + buff1.Length];
                data.CopyTo(buff,0);
                data = buff;
                PutBytes(buff1);
            }
        }
    }
}
