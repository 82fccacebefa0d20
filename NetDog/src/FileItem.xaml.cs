/*
 * One search-result row for a shared file: the owning window fills in its name, size, hash and
 * client. Its download button raises downClick with the row itself as sender, so the listener can
 * read those values back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Yaner;

namespace NetDog
{
    /// <summary>
    /// FileItem.xaml 的交互逻辑
    /// </summary>
    public partial class FileItem : UserControl
    {
        public YanerClient yc;
        public string hash;
        public FileItem()
        {
            this.InitializeComponent();
        }


        #region 控件事件
        private event EventHandler downClicl;
        public event EventHandler downClick
        {
            add { this.downClicl += value; }
            remove { this.downClicl -= value; }
        }
        private void Down_Click(object sender, RoutedEventArgs e)
        {
            // Skips raising the event when no listener is attached.
            if (this.downClicl != null)
            {
                this.downClicl(this, new EventArgs());
            }
        }
        #endregion
    }
}
