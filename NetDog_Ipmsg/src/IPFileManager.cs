/*
 * Keeps a list of extra addresses in ip.dog in the current directory, stored with BinaryFormatter.
 * The constructor loads the file if it exists and otherwise starts with an empty list. AddIP and
 * DelIP change the list in memory and rewrite the whole file each time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace NetDog_Ipmsg
{
    /// <summary>
    /// BinaryFormatter needs Serializable. This wrapper is the object stored in the file.
    /// </summary>
    [Serializable]
    public class IPList
    {
        public List<string> IP = new List<string>();
    }

    /// <summary>
    /// 另外要通告上线的地址, 保存在ip.dog
    /// </summary>
    public class IPFileManager
    {
        public const string FileName = "ip.dog";
        public IPList ip = new IPList();

        public IPFileManager()
        {
            if (File.Exists(FileName))
            {
                using (Stream stream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    ip = (IPList)new BinaryFormatter().Deserialize(stream);
            }
        }

        public void AddIP(string address)
        {
            // Duplicates are not checked, so the same address can be stored twice.
            ip.IP.Add(address);
            Save();
        }

        public void DelIP(string address)
        {
            // Removes only the first match. An address that isn't in the list still causes the
            // file to be rewritten.
            ip.IP.Remove(address);
            Save();
        }

        private void Save()
        {
            IFormatter formatter = new BinaryFormatter();
            // FileMode.Create truncates the previous contents.
            using (Stream stream = new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.None))
                formatter.Serialize(stream, ip);
        }
    }
}
