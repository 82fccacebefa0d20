/*
 * Holds a packet's bytes and a cursor. data starts with the 2-byte ID, and offset moves forward as
 * Put methods write values and Get methods read them. Numbers use BitConverter, so they follow the
 * machine's byte order. Subclasses override New to give the command table fresh instances, and
 * Parse to act on a received frame.
 */
using System;

namespace NetDog_Lib
{
    /// <summary>
    /// 数据包: 前两个字节是包的ID, 其后是内容
    /// </summary>
    public class Packet
    {
        public byte[] data;
        public int offset;

        public Packet()
        {
        }

        public Packet(int length)
        {
            data = new byte[length];
            // Writing starts just after the ID bytes.
            offset = 2;
        }

        public ushort ID
        {
            // On a little-endian machine, ID 5 is stored as 05 00.
            get { return BitConverter.ToUInt16(data, 0); }
            set { BitConverter.GetBytes(value).CopyTo(data, 0); }
        }

        public void PutInt(int value)
        {
            PutBytes(BitConverter.GetBytes(value));
        }

        public void PutBytes(byte[] bytes)
        {
            // The array does not grow, so writing past the end of data throws.
            bytes.CopyTo(data, offset);
            offset += bytes.Length;
        }

        public byte GetByte()
        {
            return data[offset++];
        }

        public int GetInt()
        {
            int value = BitConverter.ToInt32(data, offset);
            offset += 4;
            return value;
        }

        /// <summary>
        /// 从index开始取count个字节, offset移到其后
        /// </summary>
        public byte[] GetBytes(ushort count, int index)
        {
            byte[] bytes = new byte[count];
            // Starts at index, not at offset. GetBytes(4, 10) returns bytes 10 to 13 and leaves
            // offset at 14.
            Array.Copy(data, index, bytes, 0, count);
            offset = index + count;
            return bytes;
        }

        /// <summary>
        /// 取size个Unicode字符
        /// </summary>
        public string GetStringFixedSize(ushort size)
        {
            // Each character takes 2 bytes, so a size of 8 reads 16 bytes.
            string s = Global.Unicode.GetString(data, offset, size * 2);
            offset += size * 2;
            return s;
        }

        public virtual Packet New()
        {
            // The base class returns a plain Packet, whose Parse does nothing.
            return new Packet();
        }

        public virtual void Parse(Client client)
        {
        }
    }
}
