using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using NetDog.Ipmsg;
using NetDog_Ipmsg;
using NetDog;
using NetDog_Core;
using Yaner;
using NetDog.ResMananger;
using IpMsg_Client = NetDog.Ipmsg.IpMsg_Client;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.IO;

namespace NetDog
{
    /// <summary>
    /// NetDog_Main.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 私有变量
        /// <summary>
        /// Current friends window, or null when none is open. nff_Closing resets it to null, and
        /// the forwarding lambdas in Friends_Click read it each time an event fires.
        /// </summary>
        private NetDog_FriendsFrom nff;
        /// <summary>
        /// Set once the forwarding handlers are attached, so reopening the friends window does not
        /// add a second copy of each handler to IpMsg_clients and NetDogUserOnline.
        /// </summary>
        private bool nffEvents;
        private NetDog_Core.NetDogMessageServer ndms;
        private UserConfig uc;
        private YanerManger ym;
        /// <summary>
        /// Settings loaded from .\\myconfig.dog or a fresh IxrivelUser; the same object is handed
        /// to every new UserConfig window.
        /// </summary>
        private IxrivelUser myconfig;
        #endregion
        #region 公共变量
        /// <summary>
        /// Created and started in the constructor; being static, it is reachable as MainWindow.ys
        /// without a window reference.
        /// </summary>
        public static Yaner.YanerServer ys;
        #endregion
        #region 消息响应
        /// <summary>
        /// Raised with the friend's user ID as sender when the server reports a friend already in
        /// FriendList coming online; the friends window receives it through a lambda attached in
        /// Friends_Click.
        /// </summary>
        public event EventHandler NetDogUserOnline;
        #endregion
        #region 托盘图标
        /// <summary>
        /// Disposed in both exit paths, ClickClose and Window_Closing, before the application shuts
        /// down.
        /// </summary>
        System.Windows.Forms.NotifyIcon notifyIcon;
        #endregion
        #region 窗口初始化
        /// <summary>
        /// Shared message hub: Message_count and Online bind to it, and its user and message events
        /// are forwarded to the friends window.
        /// </summary>
        IpMsg_Client IpMsg_clients;
        BBS bs;
        public Calendar c;
        public MainWindow()
        {
            // Must run first, since named controls such as BBS_btn, Message_count and Online are
            // used further down in the constructor.
            InitializeComponent();
            if (File.Exists(".\\myconfig.dog"))
            {
                IFormatter formatter = new BinaryFormatter();
                Stream readerStream = new FileStream(".\\myconfig.dog", FileMode.Open, FileAccess.Read,
                                                     FileShare.Read);
                myconfig = (IxrivelUser)formatter.Deserialize(readerStream);
                readerStream.Close();
                // NetDog_Core.Calendar.Login is called only when none of the four saved fields
                // equals the empty string; otherwise the settings are just kept for UserConfig.
                if ((myconfig.Feion != "") && (myconfig.MysisePass != "") && (myconfig.Phone != "") && (myconfig.xuehao != ""))
                {
                    NetDog_Core.Calendar.Login(myconfig.Phone, myconfig.Feion, myconfig.xuehao, myconfig.MysisePass);
                }
            }
            else
            {
                // Without a saved file an empty settings object is used, so myconfig is never null
                // after construction.
                myconfig = new IxrivelUser();
            }
            // The tray menu has a single exit item wired to ClickClose.
            System.Windows.Forms.MenuItem[] childen={new System.Windows.Forms.MenuItem("退出",new EventHandler(ClickClose))};
            notifyIcon = new System.Windows.Forms.NotifyIcon();
            notifyIcon.BalloonTipText = "NetDog正在运行中喔！";
            notifyIcon.Text = "NetDog!";
            notifyIcon.Icon = new System.Drawing.Icon("icon.ico");
            notifyIcon.Visible = true;
            notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu(childen);
            notifyIcon.DoubleClick += new EventHandler(notifyIcon_DoubleClick);
            // Balloon shown with a 1000 ms timeout.
            notifyIcon.ShowBalloonTip(1000);
            ys = new YanerServer();
            ys.Start();
            // Created before the network setup because both the server message hook and the LAN
            // hooks below point at its methods.
            IpMsg_clients = new IpMsg_Client();
            #region 网络初始化
            if (NetDogServer.nc.IsLogin == false)
            {
                BBS_btn.Visibility = Visibility.Collapsed;
                if (File.Exists(".\\userinfo.dog"))
                {
                    IFormatter formatter = new BinaryFormatter();
                    Stream readerStream = new FileStream(".\\userinfo.dog", FileMode.Open, FileAccess.Read,
                                                         FileShare.Read);
                    NetDogServer.myuserInfo = (NetDog_Lib.NetDog_UserInfo)formatter.Deserialize(readerStream);
                    readerStream.Close();
                }
                // ReadMyInfo does nothing if no cache file was found and myuserInfo is still null.
                ReadMyInfo();
            }
            else
            {
                NetDogServer.nc.DisconnectServer += new EventHandler(nc_DisconnectServer);
                NetDogServer.nc.EventOnGetFriendList_Request += new EventHandler(nc_EventOnGetFriendList_Request);
                NetDogServer.nc.EventOnGetUserInfoBasic_Request += new EventHandler(nc_EventOnGetUserInfoBasic_Request);
                NetDogServer.nc.EventOnGetFriendStats_Request += new EventHandler(nc_EventOnGetFriendStats_Request);
                NetDogServer.nc.EventOnUserOnline += new EventHandler(nc_EventOnUserOnline);
                NetDogServer.nc.EventOnGetGroupInfo_Request += new EventHandler(nc_EventOnGetGroupInfo_Request);
                NetDogServer.nc.getMyInfo();
                // The message server is started only in the logged-in branch; messages from the
                // static NetDogMessageClient event go to IpMsg_clients.NetDog_MessageGet.
                ndms = new NetDogMessageServer();
                NetDogMessageClient.EventOnGet_Message += new EventHandler(IpMsg_clients.NetDog_MessageGet);
                ndms.ThreedStart();
            }
            #endregion
            #region 局域网初始化
            // LAN messaging is set up in both cases; the manager's message, online-count and exit
            // events are subscribed before StartNetwork is called.
            NetDog_Lib.Singleton<IPMsg_ClientMananger>.Instance.GetMessage += new IPMsg_General(IpMsg_clients.IpMsg_Client_GetMessage);
            NetDog_Lib.Singleton<IPMsg_ClientMananger>.Instance.GetOnlineConut += new IPMsg_General_Entry(IpMsg_clients.IpMsg_Client_AddOnlineCount);
            NetDog_Lib.Singleton<IPMsg_ClientMananger>.Instance.FriendsExit += new IPMsg_General_Exit(IpMsg_clients.Instance_FriendsExit);
            NetDog_Lib.Singleton<IPMsg_ClientMananger>.Instance.StartNetwork();
            #endregion
            // Both counters take IpMsg_clients as their binding source, so XAML bindings on them
            // read its properties.
            Message_count.DataContext = IpMsg_clients;
            Online.DataContext = IpMsg_clients;
            // Called after startup, and again whenever a child window closes.
            new NetDog_Lib.MemoryManagement().FlushMemory();
        }

        void nc_EventOnGetGroupInfo_Request(object sender, EventArgs e)
        {
            // sender carries the group list itself, which replaces NetDogServer.ng wholesale.
            NetDogServer.ng = (List<NetDog_Lib.NetDog_Group>)sender;
        }

        /// <summary>
        /// sender is a string array: [0] user ID, [1] IP. An ID not in FriendList is ignored. For a
        /// match, the first entry with that ID gets friendInfo.IsOnline set and its userip
        /// replaced, then NetDogUserOnline is raised with the ID. The event is raised on the
        /// calling thread; the friends window lambda dispatches it onward.
        /// </summary>
        void nc_EventOnUserOnline(object sender, EventArgs e)
        {
            string[] str = (string[])sender;
            if (NetDogServer.FriendList.Count(o => o.friendInfo.UserID == str[0]) > 0)
            {
                NetDogServer.FriendList.First(o => o.friendInfo.UserID == str[0]).friendInfo.IsOnline = true;
                NetDogServer.FriendList.First(o => o.friendInfo.UserID == str[0]).friendInfo.userip = str[1];
                if (NetDogUserOnline != null)
                {
                    NetDogUserOnline(str[0], new EventArgs());
                }
            }
        }

        void ys_AddShareComplete(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// sender is a serialized List&lt;Friend_stats&gt;, read with GroupInfoBinder resolving its
        /// types. For each entry whose userID matches a friend, IP, IsOnline and stats are copied;
        /// unmatched entries are skipped. Single requires that ID to occur exactly once in
        /// FriendList.
        /// </summary>
        void nc_EventOnGetFriendStats_Request(object sender, EventArgs e)
        {
            IFormatter formatter = new BinaryFormatter();
            formatter.Binder = new NetDog_Client.GroupInfoBinder();
            Stream readerStream = new MemoryStream((byte[])sender);
            readerStream.Seek(0, System.IO.SeekOrigin.Begin);
            List<NetDog_Lib.Friend_stats> fs = (List<NetDog_Lib.Friend_stats>)formatter.Deserialize(readerStream);
            foreach (NetDog_Lib.Friend_stats item in fs)
            {
                if (NetDogServer.FriendList.Count(o => o.friendInfo.UserID == item.userID) > 0)
                {
                    NetDogServer.FriendList.Single(o => o.friendInfo.UserID == item.userID).IP = item.ip;
                    NetDogServer.FriendList.Single(o => o.friendInfo.UserID == item.userID).IsOnline = true;
                    NetDogServer.FriendList.Single(o => o.friendInfo.UserID == item.userID).stats = item.stats;
                }
            }
            readerStream.Close();
        }

        /// <summary>
        /// FriendList is replaced by an empty list before deserializing, then filled with one
        /// NetDogFriend_Class per basic user info; an empty reply leaves it empty. Group info is
        /// requested last, ending the chain started by getMyInfo.
        /// </summary>
        void nc_EventOnGetFriendList_Request(object sender, EventArgs e)
        {
            IFormatter formatter = new BinaryFormatter();
            formatter.Binder = new NetDog_Client.GroupInfoBinder();
            Stream readerStream = new MemoryStream((byte[])sender);
            readerStream.Seek(0, System.IO.SeekOrigin.Begin);
            NetDogServer.FriendList = new List<NetDogFriend_Class>();
            var fl = (List<NetDog_Lib.NetDog_UserInfo_Basic>)formatter.Deserialize(readerStream);
            foreach (var item in fl)
            {
                NetDogServer.FriendList.Add(new NetDogFriend_Class(item));
            }
            readerStream.Close();
            NetDogServer.nc.getGroupInfo();
        }

        /// <summary>
        /// Deserializes the user's own profile into NetDogServer.myuserInfo on the calling thread.
        /// It then hops to the UI thread, because ReadMyInfo sets control properties, and requests
        /// the friend list from there.
        /// </summary>
        void nc_EventOnGetUserInfoBasic_Request(object sender, EventArgs e)
        {
            IFormatter formatter = new BinaryFormatter();
            formatter.Binder = new NetDog_Client.GroupInfoBinder();
            Stream readerStream = new MemoryStream((byte[])sender);
            readerStream.Seek(0, System.IO.SeekOrigin.Begin);
            NetDogServer.myuserInfo = (NetDog_Lib.NetDog_UserInfo)formatter.Deserialize(readerStream);
            readerStream.Close();
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new System.Threading.ThreadStart(() =>
                    {
                        ReadMyInfo();
                        NetDogServer.nc.getFirendList();
                    }));
        }

        /// <summary>
        /// Only reports the drop in a message box on the UI thread; nothing is unsubscribed or
        /// stopped here.
        /// </summary>
        void nc_DisconnectServer(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                new System.Threading.ThreadStart(() =>
                    {
                        MessageBox.Show("和NetDog服务器中断..NetDog转入基础聊天功能");
                    }));
        }

        /// <summary>
        /// Brings back a window hidden by SmallBtn_Click and puts it in front.
        /// </summary>
        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            if (this.Visibility == System.Windows.Visibility.Hidden)
                this.Visibility = System.Windows.Visibility.Visible;
            this.Activate();
        }

        /// <summary>
        /// Tray exit: the icon is disposed first, then the application shuts down with exit code
        /// -1.
        /// </summary>
        private void ClickClose(object sender, EventArgs e)
        {
            notifyIcon.Dispose();
            System.Windows.Application.Current.Shutdown(-1);
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// The friends window passes the number of messages just read as an int sender, and that
        /// amount is subtracted from the unread counter; for example, 5 unread minus a sender of 2
        /// leaves 3.
        /// </summary>
        private void nff_ReadMessage(object sender, EventArgs e)
        {
            IpMsg_clients.UnReadMessage -= (int)sender;
        }

        /// <summary>
        /// Closing the main window ends the application by the same steps as the tray exit item.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            notifyIcon.Dispose();
            System.Windows.Application.Current.Shutdown(-1);
        }
        #endregion

        #region 好友界面
        /// <summary>
        /// Hover shows a mouse-over icon chosen by whether the toggle is checked, and MouseLeave
        /// restores the matching resting icon. Every toolbar toggle below repeats this pattern with
        /// its own image set.
        /// </summary>
        private void CheckBox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Friends.IsChecked == false)
                friend_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\friend_ico_mouse.png");
            else
                friend_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\friend_ico_check_mouse.png");
        }

        private void Friends_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Friends.IsChecked == false)
                friend_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\friend_ico.png");
            else
                friend_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\friend_ico_in.png");
        }

        /// <summary>
        /// Checking opens a new friends window when none exists or the old one is not visible, and
        /// otherwise activates it. Unchecking closes it, which runs nff_Closing.
        /// </summary>
        private void Friends_Click(object sender, RoutedEventArgs e)
        {
            if (Friends.IsChecked == true)
            {
                friend_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\friend_ico_in.png");
                if (nff == null || nff.IsVisible == false)
                {
                    nff = new NetDog_FriendsFrom();
                    // 这些事件只注册一次, 它们总是交给当前打开的nff
                    if (!nffEvents)
                    {
                        nffEvents = true;
                        // Each lambda reads nff when the event fires, not when it is attached. One
                        // set of handlers therefore serves every later friends window and drops
                        // events while none is open. BeginInvoke moves each call onto that
                        // window's UI thread.
                        IpMsg_clients.UserOnline += (k, i) =>
                        {
                            if (nff != null)
                            {
                                nff.Dispatcher.BeginInvoke(
                                    new EventHandler(nff.AddUser), k, i);
                            }
                        };
                        IpMsg_clients.EventNetDogMessageGet += (k, i) =>
                        {
                            if (nff != null)
                            {
                                nff.Dispatcher.BeginInvoke(
                                    new EventHandler(nff.NetDog_GetMessage), k, i);
                            }
                        };
                        IpMsg_clients.UserMessageGet += (k, i) =>
                         {
                             if (nff != null)
                             {
                                 nff.Dispatcher.BeginInvoke(
                                     new EventHandler(nff.GetMessage), k, i);
                             }
                         };
                        IpMsg_clients.UserOffline += (k, i) =>
                         {
                             if (nff != null)
                             {
                                 nff.Dispatcher.BeginInvoke(
                                     new EventHandler(nff.DelUser), k, i);
                             }
                         };
                        NetDogUserOnline += (k, i) =>
                          {
                              if (nff != null)
                              {
                                  nff.Dispatcher.BeginInvoke(
                                      new EventHandler(nff.NetDog_Online), k, i);
                              }
                          };
                    }
                    // ReadMessage and Closing are attached per instance, since each friends window
                    // is a new object.
                    nff.ReadMessage += new EventHandler(nff_ReadMessage);
                    nff.Closing += new System.ComponentModel.CancelEventHandler(nff_Closing);
                    nff.Tab1.IsChecked = true;
                    nff.Show();
                }
                else
                {
                    nff.Activate();
                }
            }
            else
            {
                friend_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\friend_ico_mouse.png");
                // Close raises Closing, so nff_Closing runs next and sets the resting
                // friend_ico.png, replacing the hover icon just assigned.
                nff.Close();
            }
        }

        /// <summary>
        /// Runs however the friends window is closed, returning toggle, field and icon to the
        /// unopened state. Setting IsChecked in code does not raise Click, so this does not
        /// re-enter Friends_Click.
        /// </summary>
        private void nff_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Friends.IsChecked = false;
            nff = null;
            friend_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\friend_ico.png");
            // The collection is forced after the window reference has been dropped.
            GC.Collect();
            new NetDog_Lib.MemoryManagement().FlushMemory();
        }
        #endregion

        #region 交流声明界面
        /// <summary>
        /// Same open-or-activate pattern as the friends toggle, but here the checked icon is set
        /// after the window is shown.
        /// </summary>
        private void BBS_btn_Click(object sender, RoutedEventArgs e)
        {
            if (BBS_btn.IsChecked == true)
            {
                if (bs == null || bs.IsVisible == false)
                {
                    bs = new BBS();
                    bs.Closing += new System.ComponentModel.CancelEventHandler(bs_Closing);
                    bs.Show();
                }
                else
                {
                    bs.Activate();
                }
                bbs_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\bbs_ico_in.png");
            }
            else
            {
                // bs_Closing runs inside Close and sets the resting icon, so the hover icon set
                // next is the one that stays, unlike the friends toggle.
                bs.Close();
                bbs_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\bbs_ico_mouse.png");
            }
        }

        private void bs_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Resets the toggle and field when the BBS window closes by any route, so the next
            // check opens a fresh window.
            BBS_btn.IsChecked = false;
            bs = null;
            bbs_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\bbs_ico.png");
            GC.Collect();
            new NetDog_Lib.MemoryManagement().FlushMemory();
        }

        private void BBS_btn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (BBS_btn.IsChecked == true)
            {
                bbs_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\bbs_ico_check_mouse.png");
            }
            else
            {
                bbs_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\bbs_ico_mouse.png");
            }
        }

        private void BBS_btn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (BBS_btn.IsChecked == true)
            {
                bbs_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\bbs_ico_in.png");
            }
            else
            {
                bbs_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\bbs_ico.png");
            }
        }
        #endregion

        #region 留言
        /// <summary>
        /// The message toggle only changes its icon; no window is opened or closed for it.
        /// </summary>
        private void Message_btn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Message_btn.IsChecked == true)
            {
                Message_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\message_ico_mouse_in.png");
            }
            else
            {
                Message_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\message_ico.png");
            }
        }

        private void Message_btn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Message_btn.IsChecked == true)
            {
                Message_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\message_ico_check_mouse.png");
            }
            else
            {
                Message_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\message_ico_mouse.png");
            }
        }

        private void Message_btn_Click(object sender, RoutedEventArgs e)
        {
            if (Message_btn.IsChecked == true)
            {
                // When checked, Click shows the same image as MouseLeave does, not the check_mouse
                // hover variant used by MouseEnter.
                Message_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\message_ico_mouse_in.png");
            }
            else
            {
                Message_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\message_ico_mouse.png");
            }
        }
        #endregion

        #region 文件共享
        /// <summary>
        /// Opens or re-activates the share manager window, with the checked icon set before the
        /// window check, as with the friends toggle.
        /// </summary>
        private void Share_btn_Click(object sender, RoutedEventArgs e)
        {
            if (Share_btn.IsChecked == true)
            {
                Share_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\share_ico_in.png");
                if (ym == null || ym.IsVisible == false)
                {
                    ym = new YanerManger();
                    ym.Closing += new System.ComponentModel.CancelEventHandler(ym_Closing);
                    ym.Show();
                }
                else
                {
                    ym.Activate();
                }
            }
            else
            {
                // ym_Closing runs during Close, so the hover icon assigned afterwards overrides
                // its resting icon.
                ym.Close();
                Share_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\share_ico_mouse.png");
            }
        }

        /// <summary>
        /// Keeps Share_btn and ym in step when the share window closes by any route.
        /// </summary>
        private void ym_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Share_btn.IsChecked = false;
            ym = null;
            Share_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\share_ico.png");
            GC.Collect();
            new NetDog_Lib.MemoryManagement().FlushMemory();
        }

        private void Share_btn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Share_btn.IsChecked == true)
            {
                Share_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\share_ico_check_mouse.png");
            }
            else
            {
                Share_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\share_ico_mouse.png");
            }
        }

        private void Share_btn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Share_btn.IsChecked == true)
            {
                Share_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\share_ico_in.png");
            }
            else
            {
                Share_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\share_ico.png");
            }
        }
        #endregion

        #region 学生课表
        /// <summary>
        /// A new Calendar window gets its KECHeng text from NetDog_Core.Calendar.NextClass() before
        /// it is shown. Re-activating an open window leaves that text as it was.
        /// </summary>
        private void Calendar_btn_Click(object sender, RoutedEventArgs e)
        {
            if (Calendar_btn.IsChecked == true)
            {
                if (c == null || c.IsVisible == false)
                {
                    c = new Calendar();
                    c.Closing += new System.ComponentModel.CancelEventHandler(c_Closing);
                    c.KECHeng.Text = NetDog_Core.Calendar.NextClass();
                    c.Show();
                }
                else
                {
                    c.Activate();
                }
                Calendar_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\Calendar_ico_in.png");
            }
            else
            {
                // c_Closing runs inside Close, and the hover icon set next replaces its resting
                // icon.
                c.Close();
                Calendar_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\Calendar_ico_mouse.png");
            }
        }

        /// <summary>
        /// Unchecks the toggle and nulls c whenever the calendar window closes, so the next click
        /// creates a new one.
        /// </summary>
        private void c_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Calendar_btn.IsChecked = false;
            c = null;
            Calendar_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\Calendar_ico.png");
            GC.Collect();
            new NetDog_Lib.MemoryManagement().FlushMemory();
        }

        private void Calendar_btn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Calendar_btn.IsChecked == true)
            {
                Calendar_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\Calendar_ico_in.png");
            }
            else
            {
                Calendar_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\Calendar_ico.png");
            }
        }

        private void Calendar_btn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Calendar_btn.IsChecked == true)
            {
                Calendar_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\Calendar_ico_check_mouse.png");
            }
            else
            {
                Calendar_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\Calendar_ico_mouse.png");
            }
        }
        #endregion

        #region 配置信息
        private void Config_btn_Click(object sender, RoutedEventArgs e)
        {
            if (Config_btn.IsChecked == true)
            {
                // A new UserConfig receives the shared myconfig object before init() is called on
                // it.
                if (uc == null || uc.IsVisible == false)
                {
                    uc = new UserConfig();
                    uc.myconfig = myconfig;
                    uc.init();
                    uc.Closing += new System.ComponentModel.CancelEventHandler(uc_Closing);
                    uc.Show();
                }
                else
                {
                    uc.Activate();
                }
                Config_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\Config_ico_in.png");
            }
            else
            {
                // uc_Closing runs during Close, and the hover icon set afterwards is the one that
                // stays.
                uc.Close();
                Config_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\Config_ico_mouse.png");
            }
        }

        /// <summary>
        /// Keeps Config_btn and uc in step when the settings window closes by any route.
        /// </summary>
        private void uc_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Config_btn.IsChecked = false;
            uc = null;
            Config_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\Config_ico.png");
            GC.Collect();
            new NetDog_Lib.MemoryManagement().FlushMemory();
        }

        private void Config_btn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Config_btn.IsChecked == true)
            {
                Config_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\Config_ico_check_mouse.png");
            }
            else
            {
                Config_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\Config_ico_mouse.png");
            }
        }

        private void Config_btn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (Config_btn.IsChecked == true)
            {
                Config_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\Config_ico_in.png");
            }
            else
            {
                Config_ico.Source = NetDog_Icon.ReadIcon(".\\Resources\\ico\\Config_ico.png");
            }
        }
        #endregion
        /// <summary>
        /// Hover and leave swap between two fixed images; this button has no checked state.
        /// </summary>
        private void SmallBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            SmallIco.Source = NetDog_Icon.ReadIcon(".\\Resources\\over_small.png");
        }

        private void SmallBtn_MouseLeave(object sender, MouseEventArgs e)
        {
            SmallIco.Source = NetDog_Icon.ReadIcon(".\\Resources\\normal_small.png");
        }

        private void SmallBtn_Click(object sender, RoutedEventArgs e)
        {
            // Hides rather than minimizes, so the window leaves the taskbar while the process
            // keeps running; the tray double-click brings it back.
            this.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Copies the cached profile's nickname into the Configuration singleton and fills the head
        /// image, name and signature controls. It does nothing while myuserInfo is null. It is
        /// called from the constructor and, on the UI thread, from the user-info handler.
        /// </summary>
        public void ReadMyInfo()
        {
            if (NetDogServer.myuserInfo != null)
            {
                NetDog_Lib.Singleton<Configuration>.Instance.User_NickName = NetDogServer.myuserInfo.NickName;
                UserHead.Source = NetDog_Icon.ByteArrayToBitmapImage(NetDogServer.myuserInfo.userHeand);
                User_name.Text = NetDogServer.myuserInfo.NickName;
                Signature.Text = NetDogServer.myuserInfo.Signature;
            }
        }
    }
}
