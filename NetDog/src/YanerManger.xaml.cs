/*
 * Window for managing local shared folders through the static MainWindow.ys object. When that
 * object exists, the constructor subscribes to its share-added event and lists the current shares.
 * Adding a folder starts an asynchronous share, and the completion event refreshes the list on the
 * UI thread. The Search button opens a YanerShare window, replacing any one opened earlier.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.IO;
using System.Threading;
using WinForms = System.Windows.Forms;
using System.Data;
namespace NetDog
{
    /// <summary>
    /// YanerManger.xaml 的交互逻辑
    /// </summary>
    public partial class YanerManger : Window
    {
        public YanerShare ys;
        public YanerManger()
        {
            this.InitializeComponent();

            // Without a share object, no handler is hooked and the list is left empty.
            if (MainWindow.ys != null)
            {
                MainWindow.ys.AddShareComplete += new EventHandler(ys_AddShareComplete);
                GetFileList();
            }
        }

        /// <summary>
        /// 获取文件列表
        /// </summary>
        public void GetFileList()
        {
            // Rebuilds the list from scratch on each call: the table's "名称" and "文件数" columns fill
            // one ShareFileItem per row.
            DataTable dt = MainWindow.ys.GetShareFile();
            File.Children.Clear();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ShareFileItem sfi = new ShareFileItem();
                sfi.Path.Content = dt.Rows[i]["名称"].ToString();
                sfi.FileNum.Content = dt.Rows[i]["文件数"].ToString();
                File.Children.Add(sfi);
            }
        }

        private void NetDog_BasicForm_WindowsMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void NetDog_BasicForm_SmallButtonClick(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void NetDog_BasicForm_CloseButtonClick(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void AddDir_Click(object sender, RoutedEventArgs e)
        {
            WinForms.FolderBrowserDialog fbd = new WinForms.FolderBrowserDialog();
            fbd.ShowDialog();
            // An empty path means no folder was chosen, so no share is started.
            if (fbd.SelectedPath != "")
            {
                MainWindow.ys.AsynAddDirShareFile(fbd.SelectedPath);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Unhooks from the long-lived share object so it stops calling into this closed
            // window.
            if (MainWindow.ys != null)
                MainWindow.ys.AddShareComplete -= new EventHandler(ys_AddShareComplete);
        }

        private void ys_AddShareComplete(object sender, EventArgs e)
        {
            // Marshalled to the UI thread because GetFileList replaces controls.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                if (NetDogServer.nc.IsLogin)
                {
                 
                }
                GetFileList();

            }));
        }

        private void Search_Click(object sender, RoutedEventArgs e)
        {
            // Only one search window is kept: an existing one is closed before a fresh instance is
            // shown.
            if (this.ys == null)
            {
                this.ys = new YanerShare();
                this.ys.Show();
            }
            else
            {
                this.ys.Close();
                this.ys = new YanerShare();
                this.ys.Show();
            }
        }
    }
}
