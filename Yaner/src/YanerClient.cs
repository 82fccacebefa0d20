/*
 * Talks to a YanerServer at one IP over TCP, using newline-ended UTF-8 text lines. Search and
 * download each open their own connection on a background thread through Run. Results arrive only
 * through events, and any exception, including a refused connection, goes to the console. A search
 * collects one tab-separated line per file until the server closes the connection. A download
 * reads a decimal size line, then copies the bytes to a file and reports the speed about once a
 * second. Eventspeed and DownLoadComp are static, so their handlers hear from every instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Yaner
{
    /// <summary>
    /// 向一个YanerServer搜索共享文件和下载文件
    /// </summary>
    public class YanerClient
    {
        public event EventHandler GetSearchComplete;
        public static event EventHandler Eventspeed;
        public static event EventHandler DownLoadComp;

        private string ip;

        public YanerClient(string ip)
        {
            this.ip = ip;
        }

        /// <summary>
        /// 搜索名称含有keyword的文件, 结果的第1,2,3列是文件名, 大小(字节), 哈希
        /// </summary>
        public void AsynserchServerFile(string keyword)
        {
            Run(() =>
            {
                DataTable dt = new DataTable();
                // Column 0 holds a row number starting at 1, added here; the server's three fields
                // fill columns 1 to 3.
                foreach (string column in new[] { "序号", "文件名", "大小", "哈希" })
                    dt.Columns.Add(column);
                using (TcpClient client = new TcpClient(ip, YanerServer.Port))
                using (NetworkStream stream = client.GetStream())
                {
                    Send(stream, "search\t" + keyword);
                    string line;
                    // Reads until the server closes the connection. A line with fewer than three
                    // tab-separated fields throws, and the search then ends without raising
                    // GetSearchComplete.
                    while ((line = ReadLine(stream)) != null)
                    {
                        string[] f = line.Split('\t');
                        dt.Rows.Add(dt.Rows.Count + 1, f[0], f[1], f[2]);
                    }
                }
                // Raised on the worker thread, with the DataTable as sender.
                if (GetSearchComplete != null)
                    GetSearchComplete(dt, new EventArgs());
            });
        }

        /// <summary>
        /// 按哈希下载文件到m.filePath
        /// </summary>
        public void AsynGetP2PFile(Command m)
        {
            Run(() =>
            {
                using (TcpClient client = new TcpClient(ip, YanerServer.Port))
                using (NetworkStream stream = client.GetStream())
                {
                    // The request is the command and the hash joined by a tab, such as getfile, a
                    // tab, then the hash.
                    Send(stream, m.cmd + "\t" + m.hash);
                    // A negative size means the server doesn't share that hash; in that case no
                    // file is created.
                    long size = long.Parse(ReadLine(stream));
                    if (size < 0)
                    {
                        Console.WriteLine("Yaner: " + ip + " does not share " + m.hash);
                        return;
                    }
                    byte[] buffer = new byte[65536];
                    long got = 0, lastGot = 0;
                    Stopwatch watch = Stopwatch.StartNew();
                    // FileMode.Create overwrites any existing file at filePath.
                    using (Stream file = new FileStream(m.filePath, FileMode.Create, FileAccess.Write))
                    {
                        int n;
                        // Stops once size bytes are written or the stream ends. An early end still
                        // raises DownLoadComp.
                        while (got < size && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            file.Write(buffer, 0, n);
                            got += n;
                            if (watch.ElapsedMilliseconds >= 1000 && Eventspeed != null)
                            {
                                // Bytes per second since the last report, sent as a boxed long:
                                // 3,000,000 bytes in 1,500 ms reports 2,000,000.
                                Eventspeed((got - lastGot) * 1000 / watch.ElapsedMilliseconds, new EventArgs());
                                lastGot = got;
                                // Resetting lastGot and the watch starts the next interval.
                                watch.Restart();
                            }
                        }
                    }
                    if (DownLoadComp != null)
                        DownLoadComp(m, new EventArgs());
                }
            });
        }

        private static void Run(ThreadStart work)
        {
            Thread t = new Thread(() =>
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Yaner: " + e.Message);
                }
            });
            // A background thread, so an unfinished transfer does not keep the process alive.
            t.IsBackground = true;
            t.Start();
        }

        private static void Send(Stream stream, string line)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// 读一行(UTF-8), 流结束时返回null
        /// </summary>
        internal static string ReadLine(Stream stream)
        {
            List<byte> bytes = new List<byte>();
            int b;
            // Reads one byte at a time, so bytes after the newline, such as file data after the
            // size line, stay in the stream.
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                bytes.Add((byte)b);
            // Returns null only when the stream ends before any byte is read; a last line without
            // a newline is still returned.
            return b < 0 && bytes.Count == 0 ? null : Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}
