/*
 * Login window that drives a NetDog_Core.NetDog_Client kept in the static NetDogServer.nc field.
 * Clicking login with both fields filled shows a waiting panel and starts a connection. The
 * connect event then sends the credentials, and the login-result event either opens MainWindow and
 * closes this window or reports the failure and hides the panel. Two of the client handlers
 * marshal their UI work through the Dispatcher. A second button opens MainWindow without logging
 * in, and a third writes a sample userinfo.dog file.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Threading;

namespace NetDog
{
    public partial class NetDogLogin : Window
    {
        public NetDogLogin()
        {
            InitializeComponent();
            // A new client is created for each login window and stored in the shared static field,
            // replacing whatever client it held. The three subscriptions below carry connect and
            // login results back to this window.
            NetDogServer.nc = new NetDog_Core.NetDog_Client();
            NetDogServer.nc.CannotConnectServer += new EventHandler(nc_CannotConnectServer);
            NetDogServer.nc.ConnectServer += new EventHandler(nc_ConnectServer);
            NetDogServer.nc.EventOnLogin_Request += new EventHandler(nc_OnLogin_Request);
        }

        private void NetDog_BasicForm_WindowsMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void NetDog_BasicForm_SmallButtonClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void NetDog_BasicForm_CloseButtonClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Closing the login window ends the whole application through Shutdown. The other
            // windows' close handlers close only themselves.
            System.Windows.Application.Current.Shutdown();
            this.Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only empty strings are rejected, so whitespace-only input passes and is sent.
            if(UserName.Text!="" &&Password.Password!="")
            {
                LoginPlane.Visibility = System.Windows.Visibility.Visible;
                // Credentials are not sent here. They are sent from nc_ConnectServer once the
                // connect event fires.
                NetDogServer.nc.ContentServer();
            }
            else
            {
                MessageBox.Show("请输入账号与密码");
            }
        }


        void nc_OnLogin_Request(object sender, EventArgs e)
        {
            // The client reports the login outcome as a boxed bool in sender, not in e. Any other
            // sender type makes this cast throw.
            if ((bool)sender)
            {
                // BeginInvoke queues the delegate on the window's thread and returns at once.
                // MainWindow is therefore opened there, not on the thread that raised the event.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    MainWindow m = new MainWindow();
                    m.Show();
                    this.Close();
                });
            }
            else
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
                {
                    MessageBox.Show("密码或帐号错误");
                    LoginPlane.Visibility = System.Windows.Visibility.Collapsed;
                });
            }
        }


        void nc_ConnectServer(object sender, EventArgs e)
        {
             this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate
             {
                Message.Content = "已经连接服务器,正在验证帐号!";
                // The fields are read inside the dispatched delegate when the connection is
                // reported. Any edits made while connecting are what gets sent.
                NetDogServer.nc.Login(UserName.Text, Password.Password);
            });
        }

        void nc_CannotConnectServer(object sender, EventArgs e)
        {
            // Only the status text changes; the waiting panel made visible by Button_Click stays
            // shown.
            Message.Content = "无法连接服务器!请稍后尝试!";
        }


        /// <summary>
        /// Skips connecting and logging in and opens MainWindow directly. The shared client exists
        /// but is never connected on this path.
        /// </summary>
        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            MainWindow m = new MainWindow();
            m.Show();
            this.Close();
        }


        /// <summary>
        /// Writes a sample user, with the bytes of hand.png as the head image, to userinfo.dog in the
        /// working directory, where the offline start reads it. FileMode.Create overwrites any earlier file.
        /// </summary>
        private void Button_Click2(object sender, RoutedEventArgs e)
        {
            NetDog_Lib.NetDog_UserInfo u = new NetDog_Lib.NetDog_UserInfo();
            FileStream f = File.OpenRead(@".\hand.png");
            u.userHeand = new byte[f.Length];
            u.NickName = "示例用户";
            u.UserID = "demo_user";
            u.Signature = "我都系单身";
            f.Read(u.userHeand, 0, (int)f.Length);
            f.Close();
            IFormatter formatter = new BinaryFormatter();
            Stream stream = new FileStream("userinfo.dog", FileMode.Create, FileAccess.Write, FileShare.None);
            formatter.Serialize(stream, u);
            stream.Close();
        }

    }
}
