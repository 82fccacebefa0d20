/*
 * Holds IPMSG constants: the protocol version, the UDP port, command codes in the low byte, and
 * option flags in higher bits that are OR-ed onto a command.
 */
namespace NetDog_Ipmsg
{
    /// <summary>
    /// IPMSG协议的常量
    /// </summary>
    public static class Definitions
    {
        public const int IPMSG_VERSION = 1;
        public const int IPMSG_DEFAULT_PORT = 2425;

        // 命令 (低8位)
        public const uint IPMSG_BR_ENTRY = 0x00000001;
        public const uint IPMSG_BR_EXIT = 0x00000002;
        public const uint IPMSG_ANSENTRY = 0x00000003;
        public const uint IPMSG_SENDMSG = 0x00000020;
        public const uint IPMSG_RECVMSG = 0x00000021;

        // 选项
        public const uint IPMSG_SENDCHECKOPT = 0x00000100;
        public const uint IPMSG_BROADCASTOPT = 0x00000400;

        /// <summary>
        /// Strips the option bits: IPMSG_SENDMSG | IPMSG_SENDCHECKOPT is 0x120, and masking it
        /// gives 0x20.
        /// </summary>
        public static uint GET_MODE(uint command)
        {
            return command & 0x000000ff;
        }
    }
}
