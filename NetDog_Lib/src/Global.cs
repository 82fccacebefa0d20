/*
 * Exposes UTF-16 little-endian, which Packet uses to decode fixed-size strings.
 */
using System.Text;

namespace NetDog_Lib
{
    public static class Global
    {
        public static Encoding Unicode = Encoding.Unicode;
    }
}
