/*
 * Shares local files over TCP port 25006 and answers searches and downloads from an in-memory
 * index. AsynAddDirShareFile walks a directory on a background thread and records the name, size,
 * path and lowercase MD5 hex of every file. It then swaps that directory's entries into the list
 * and raises AddShareComplete. Start accepts connections on another background thread and gives
 * each one its own thread running Answer. Answer reads one tab-separated request line and writes
 * either match lines or one file. The files list is the lock for both lists, so GetShareFile and
 * Answer never see a directory half replaced.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Yaner
{
    /// <summary>
    /// 文件共享服务器: 在TCP 25006上回答搜索("search\t关键字")和取文件("getfile\t哈希")
    /// </summary>
    public class YanerServer
    {
        public const int Port = 25006;

        public event EventHandler AddShareComplete;

        private class ShareFile
        {
            public string dir, name, path, hash;
            public long size;
        }

        private List<ShareFile> files = new List<ShareFile>();
        private List<string> dirs = new List<string>();
        private TcpListener listener;

        public void Start()
        {
            try
            {
                listener = new TcpListener(IPAddress.Any, Port);
                listener.Start();
            }
            catch (SocketException e)
            {
                Console.WriteLine("Yaner cannot listen on port " + Port + ": " + e.Message);
                return;
            }
            // The client variable is declared inside the loop, so each Answer thread captures its
            // own connection rather than a shared one.
            Thread t = new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    Thread answer = new Thread(() => Answer(client));
                    answer.IsBackground = true;
                    answer.Start();
                }
            });
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// 后台给目录里的文件建索引(名称, 大小, MD5), 完成后触发AddShareComplete
        /// </summary>
        public void AsynAddDirShareFile(string dir)
        {
            Thread t = new Thread(() =>
            {
                List<ShareFile> found = new List<ShareFile>();
                foreach (string path in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                {
                    ShareFile f = new ShareFile();
                    f.dir = dir;
                    f.name = Path.GetFileName(path);
                    f.path = path;
                    f.size = new FileInfo(path).Length;
                    // Hash bytes become hex without dashes and in lower case: bytes AB 01 give
                    // "AB-01", then "ab01". A getfile request must send the hash in this form to
                    // match.
                    using (MD5 md5 = MD5.Create())
                    using (Stream s = File.OpenRead(path))
                        f.hash = BitConverter.ToString(md5.ComputeHash(s)).Replace("-", "").ToLower();
                    found.Add(f);
                }
                lock (files)
                {
                    // Removing before adding means that indexing the same dir string again
                    // replaces its files instead of duplicating them. Directories are compared as
                    // exact strings.
                    files.RemoveAll(f => f.dir == dir);
                    files.AddRange(found);
                    if (!dirs.Contains(dir))
                        dirs.Add(dir);
                }
                // Raised on the indexing thread after the lock is released, so handlers run off
                // the caller's thread.
                if (AddShareComplete != null)
                    AddShareComplete(this, new EventArgs());
            });
            t.IsBackground = true;
            t.Start();
        }

        public DataTable GetShareFile()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("名称");
            dt.Columns.Add("文件数");
            lock (files)
                foreach (string dir in dirs)
                    dt.Rows.Add(dir, files.FindAll(f => f.dir == dir).Count);
            return dt;
        }

        private void Answer(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    // Element 0 of the split line is the command and element 1 is the keyword or
                    // hash.
                    string[] request = YanerClient.ReadLine(stream).Split('\t');
                    List<ShareFile> match;
                    // Search matches every name containing element 1, ignoring case. Any other
                    // command compares element 1 with the stored hash exactly.
                    lock (files)
                        match = files.FindAll(f => request[0] == "search" ? f.name.IndexOf(request[1], StringComparison.OrdinalIgnoreCase) >= 0 : f.hash == request[1]);
                    if (request[0] == "search")
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (ShareFile f in match)
                            sb.Append(f.name + "\t" + f.size + "\t" + f.hash + "\n");
                        byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
                        stream.Write(bytes, 0, bytes.Length);
                    }
                    else if (request[0] == "getfile")
                    {
                        // The header is the indexed size, or -1 when no file has that hash,
                        // followed by a newline: for example "2048\n", then the bytes of the first
                        // matching file. A command that is neither search nor getfile gets no
                        // reply before the connection closes.
                        byte[] head = Encoding.UTF8.GetBytes((match.Count == 0 ? -1 : match[0].size) + "\n");
                        stream.Write(head, 0, head.Length);
                        if (match.Count > 0)
                            using (Stream s = File.OpenRead(match[0].path))
                                s.CopyTo(stream);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure is logged and ends only this connection; the accept loop keeps
                // running.
                Console.WriteLine("Yaner: " + e.Message);
            }
        }
    }
}
