/*
 * Packet with ID 20 whose raw byte payload is copied directly after the two ID bytes.
 */
using System;
using System.Collections.Generic;
using NetDog_Lib;

namespace NetDog_Core.Packets.Server
{
    public class SendYaner : Packet
    {
        public SendYaner(byte[] yaner) 
            : base()
        {
            data = new byte[yaner.Length + 2];
            this.ID = 20;
            offset = 2;
            yaner.CopyTo(data, offset);
        }
    }
}
