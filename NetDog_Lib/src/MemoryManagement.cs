/*
 * Forces a full garbage collection and waits for finalizers. On Windows it then asks the OS to
 * trim the process working set; on other platforms only the collection runs.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace NetDog_Lib
{
    /// <summary>
    /// 回收内存, 在Windows上把工作集交还系统
    /// </summary>
    public class MemoryManagement
    {
        [DllImport("kernel32.dll")]
        private static extern bool SetProcessWorkingSetSize(IntPtr process, IntPtr min, IntPtr max);

        public void FlushMemory()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The guard means kernel32 is called only on Windows, where it exists.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, (IntPtr)(-1), (IntPtr)(-1));
        }
    }
}
