namespace Yaner
{
    /// <summary>
    /// 发给共享服务器的请求: cmd为"getfile"时按hash取文件, 存到filePath
    /// </summary>
    public class Command
    {
        public string cmd;
        public string filePath;
        public long fileSize;
        public string hash;
    }
}
