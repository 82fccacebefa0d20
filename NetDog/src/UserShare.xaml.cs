/*
 * Window that searches another peer's shared files and downloads one of them. Button_Click creates
 * a YanerClient for the ip field, which the caller must set first, and starts an asynchronous
 * search. Addcomplete receives the result table and marshals onto the UI thread to build FileItem
 * rows. Clicking a row's download button asks for a save path and sends a getfile Command.
 * Progress and completion arrive through static YanerClient events, which are hooked on each click
 * and unhooked when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Forms;
using NetDog.Ipmsg;
using System.Threading;
using NetDog_Ipmsg;
using NetDog_Lib;
using NetDog_Core;
using NetDog.ResMananger;
using WinForms = System.Windows.Forms;



using System.Windows.Threading;
using System.Security.Cryptography;
using Yaner;



using System.Data;

namespace NetDog
{
    /// <summary>
    /// UserShare.xaml 的交互逻辑
    /// </summary>
    public partial class UserShare : Window
    {
        public string ip;
        public YanerClient yc;

        public UserShare()
        {
            this.InitializeComponent();
        }

        private void NetDog_BasicForm_CloseButtonClick(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void NetDog_BasicForm_WindowsMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void NetDog_BasicForm_SmallButtonClick(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
           // Every click builds a fresh client for the current ip and subscribes to that client's
           // search event.
           yc = new YanerClient(ip);
                yc.GetSearchComplete += new EventHandler(Addcomplete);
                // Line breaks typed into the search box are stripped before the query is sent.
                yc.AsynserchServerFile(SerchName.Text.Replace("\r\n", ""));
        }
        public void Addcomplete(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                // Old rows are dropped so the panel shows only the latest result.
                FileItemPanel.Children.Clear();
                // The sender is the result table; columns 1, 2 and 3 are read as name, size and
                // hash, and column 0 is not used.
                DataTable dt = (DataTable)sender;

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    FileItem fi = new FileItem();
                    fi.FileName.Text = dt.Rows[i][1].ToString();
                    fi.Size.Text = dt.Rows[i][2].ToString();
                    fi.yc = this.yc;
                    fi.hash = dt.Rows[i][3].ToString();
                    fi.downClick += new EventHandler(this.fi_downClick);
                    this.FileItemPanel.Children.Add(fi);
                }


            }));
        }
        private void GetMessage(object o, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                // The sender's text is parsed as a whole number and divided by 1024*1024; for
                // example, 3145728 gives 3.00 and shows "3.00M/s". Text that is not a whole number
                // makes long.Parse throw.
                speed.Text = (long.Parse(o.ToString()) / (1024.0 * 1024)).ToString("0.00") + "M/s";
            }));
        }

        private void fi_downClick(object sender, EventArgs e)
        {
            FileItem fi = (FileItem)sender;

            // The events are static, so removing before adding keeps a single subscription per
            // window however many rows are clicked. Delegate removal matches on target and method,
            // so the new delegate instance still unhooks the earlier one.
            YanerClient.DownLoadComp -= new EventHandler(this.YanerClient_DownLoadComp);
            YanerClient.DownLoadComp += new EventHandler(this.YanerClient_DownLoadComp);
            YanerClient.Eventspeed -= new EventHandler(this.GetMessage);
            YanerClient.Eventspeed += new EventHandler(this.GetMessage);

            Command m = new Command();
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.CheckFileExists = false;
            sfd.Filter = "保存的文件(*.*)|*.*";
            sfd.FilterIndex = 2;
            sfd.FileName = fi.FileName.Text;
            sfd.RestoreDirectory = true;
            WinForms.DialogResult result = sfd.ShowDialog();
            // Cancelling, or leaving the name empty, ends here without sending a request.
            if (result == WinForms.DialogResult.OK && sfd.FileName != "")
            {
                m.cmd = "getfile";
                m.filePath = sfd.FileName;
                // The size text shown in the row is parsed back into a long, so it must stay a
                // plain integer or the parse throws.
                m.fileSize = long.Parse(fi.Size.Text);
                m.hash = fi.hash;
                this.yc.AsynGetP2PFile(m);
            }
        }



        private void Window_Closed(object sender, EventArgs e)
        {
            // Without this, the static events would keep a reference to the closed window and go
            // on invoking its handlers.
            YanerClient.DownLoadComp -= new EventHandler(this.YanerClient_DownLoadComp);
            YanerClient.Eventspeed -= new EventHandler(this.GetMessage);
        }

        private void YanerClient_DownLoadComp(object sender, EventArgs e)
        {
            // Goes through the Dispatcher because the completion event may be raised off the UI
            // thread.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                System.Windows.MessageBox.Show("下载完毕");
            }));
        }


    }
}
