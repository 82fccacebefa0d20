using System;
using System.Collections.Concurrent;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using Xunit;
using Yaner;

namespace NetDog.Tests
{
    // YanerServer shares a folder, YanerClient searches it and downloads a file
    public class YanerTests
    {
        private static DataTable Search(YanerClient yc, string keyword)
        {
            BlockingCollection<DataTable> result = new BlockingCollection<DataTable>();
            yc.GetSearchComplete += (s, e) => result.Add((DataTable)s);
            yc.AsynserchServerFile(keyword);
            DataTable dt;
            Assert.True(result.TryTake(out dt, 10000));
            return dt;
        }

        [Fact]
        public void ShareSearchAndDownload()
        {
            string dir = Path.Combine(Path.GetTempPath(), "yaner-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            byte[] notes = new byte[200000];
            // Seeded, so the content and therefore its MD5 are the same on every run.
            new Random(7).NextBytes(notes);
            File.WriteAllBytes(Path.Combine(dir, "数据结构笔记.pdf"), notes);
            File.WriteAllText(Path.Combine(dir, "readme.txt"), "hello");

            YanerServer ys = new YanerServer();
            ys.Start();
            ManualResetEventSlim shared = new ManualResetEventSlim();
            // Subscribed before the share is started so its completion cannot be missed.
            ys.AddShareComplete += (s, e) => shared.Set();
            ys.AsynAddDirShareFile(dir);
            Assert.True(shared.Wait(10000));
            DataRow row = Assert.Single(ys.GetShareFile().Rows.Cast<DataRow>());
            Assert.Equal(dir, row["名称"].ToString());
            // Both files count, though only the pdf matches the search below.
            Assert.Equal("2", row["文件数"].ToString());

            YanerClient yc = new YanerClient("127.0.0.1");
            // The keyword appears only in the pdf's name, so one row comes back with the name, the
            // size and the lowercase hex MD5 of its contents.
            DataTable found = Search(yc, "结构");
            DataRow file = Assert.Single(found.Rows.Cast<DataRow>());
            Assert.Equal("数据结构笔记.pdf", file[1].ToString());
            Assert.Equal(200000, long.Parse(file[2].ToString()));
            Assert.Equal(Convert.ToHexString(MD5.HashData(notes)).ToLower(), file[3].ToString());
            Assert.Empty(Search(new YanerClient("127.0.0.1"), "不存在").Rows);

            BlockingCollection<object> done = new BlockingCollection<object>();
            YanerClient.DownLoadComp += (s, e) => done.Add(s);
            // Hash and size come from the search row; filePath is the local target, written into
            // the shared folder itself.
            Command m = new Command { cmd = "getfile", filePath = Path.Combine(dir, "download.pdf"), fileSize = 200000, hash = file[3].ToString() };
            yc.AsynGetP2PFile(m);
            object comp;
            Assert.True(done.TryTake(out comp, 10000));
            Assert.Equal(notes, File.ReadAllBytes(m.filePath));

            Command unknown = new Command { cmd = "getfile", filePath = Path.Combine(dir, "none.bin"), fileSize = 1, hash = "00" };
            yc.AsynGetP2PFile(unknown);
            // An unknown hash gives no completion within 1.5 seconds and leaves no file behind.
            Assert.False(done.TryTake(out comp, 1500));
            Assert.False(File.Exists(unknown.filePath));
            Directory.Delete(dir, true);
        }
    }
}
