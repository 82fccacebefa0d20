/*
 * Chat window for one contact, either an IPMsg or FeiQ peer in thisClient or a NetDog friend in
 * netdogclient. The caller sets one of the two, then calls Init and the matching loader:
 * loadmessage for a peer, NetDogLoadMessage for a friend. Both loaders append a header paragraph
 * and a body paragraph per message to ReadMessageBox and then drop the shown entries from their
 * queue. Button_Click sends by the same choice and echoes through ShowMyMessage. The camera and
 * share buttons each toggle one child window, and a window hook turns pointer positions near the
 * border into hit-test results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using NetDog_Core;

namespace NetDog
{
    public partial class UserMessageBox : Window
    {
        public NetDog_Ipmsg.IpMsg_Client thisClient;
        public System.Collections.Generic.Dictionary<UInt16, NetDog_Lib.Packet> commandTable;


        public NetDogFriend_Class netdogclient;
        /// <summary>
        /// Raised by loadmessage for a non-ad peer before its messages are shown, with the pending
        /// message count, boxed, as sender rather than this window.
        /// </summary>
        public event EventHandler ReadMessage;
        /// <summary>
        /// Open video and share windows, null while none is open; their Closing handlers set them
        /// back to null.
        /// </summary>
        public Video v = null;
        public UserShare us = null;
        public UserMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// thisClient takes priority, and netdogclient is read only when thisClient is null, so one
        /// of the two must be set before this call.
        /// </summary>
        public void Init()
        {
            if(thisClient!=null)
            {
                NickName.Content = thisClient.User_NickName + "(" + thisClient.IP + ")";
                if (!thisClient.IsFerQ)
                    qianming.Content = "飞鸽传书(IPMSG)用户.";
                else
                    qianming.Content = "飞秋(FeiQ)用户";
            }
            else
            {
                NickName.Content = netdogclient.friendInfo.NickName;
                qianming.Content = netdogclient.friendInfo.Signature;
                this.UserHead.Source =NetDog_Icon.ByteArrayToBitmapImage(netdogclient.friendInfo.userHeand);
            }
        }
       

        #region Event

        private void NetDog_BasicForm_WindowsMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();//窗体可以拖动
        }

        private void NetDog_BasicForm_SmallButtonClick(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void NetDog_BasicForm_CloseButtonClick(object sender, MouseButtonEventArgs e)
        {
           
            this.Close();
        }

        #endregion


        

        /// <summary>
        /// Shows every queued message of a normal peer, or only the newest for an ad peer.
        /// Afterwards a normal peer's queue is emptied and an ad peer's queue is cut down to its
        /// last entry. Example: five queued ad messages show index 4 only and leave one entry. With
        /// an empty queue nothing is added, but the MessageIn storyboard still runs.
        /// </summary>
        public void loadmessage()
        {
            if(thisClient != null)
            {
                // With these nested ifs the event fires only when it has a subscriber and the peer
                // is not an ad client.
                if(ReadMessage!=null)
                if (!thisClient.IsAd)
                    ReadMessage(thisClient.Message.Count, new EventArgs());
                for (int i = 0; i < thisClient.Message.Count; i++)
                {
                    if(thisClient.IsAd)
                    {
                        //广告是在接受到新消息的时候相应，所以要设计成，只有最后一条记录才弹出。
                        //弹出完消息后，就关掉。例如： 老记录1,老记录2, 新记录1, 新纪录2, 新纪录3
                        //弹出后，就变成了：老记录一，老记录2，老纪录3.
                        i = thisClient.Message.Count - 1;  
                    }
                    
                    var temp = thisClient.Message[i];
                    
                    // Header line: nickname and receive time in white on a grey band, with the
                    // bundled netdog.png as the avatar for IPMsg peers.
                    Run time = new Run(this.thisClient.User_NickName+" ["+temp.MessageTime.ToString()+"]");
                    SolidColorBrush sb = new SolidColorBrush();
                    sb.Color = Color.FromRgb(255, 255, 255);
                    time.Foreground = sb;
                    Image UserHe = new Image();
                    BitmapImage bi = new BitmapImage();
                    UserHe.IsEnabled = true;
                    bi.BeginInit();
                    bi.UriSource = new Uri("netdog.png", UriKind.Relative);
                    bi.EndInit();
                    UserHe.Source = bi;
                    UserHe.Height = 20;
                    UserHe.Width = 20;
                    UserHe.Margin = new Thickness(0);
                    UserHe.Stretch = System.Windows.Media.Stretch.UniformToFill;
                    InlineUIContainer inlineUIContainer = new InlineUIContainer(UserHe);
                    Paragraph para = new Paragraph(inlineUIContainer);
                    para.Inlines.Add(time);
                    para.Background = new SolidColorBrush(Color.FromRgb(100, 100, 100));
                    para.LineHeight = 24;
                    para.LineStackingStrategy = System.Windows.LineStackingStrategy.BlockLineHeight;
                    ReadMessageBox.Document.Blocks.Add(para);
                    // The body paragraph holds the message text under its header.
                    para = new Paragraph(new Run( temp.Message));
                    para.LineHeight = 1;
                    ReadMessageBox.Document.Blocks.Add(para);
                }

                // Scrolling after every paragraph is added keeps the newest message in view.
                ReadMessageBox.ScrollToEnd();
                if (thisClient.IsAd )
                {
                    // For an ad client, entries other than the last are removed, from the back so
                    // that no index is skipped.
                    for (int i = thisClient.Message.Count-2; i >= 0; i--)
                    {
                        thisClient.Message.RemoveAt(i);
                    }
                }
                else
                {
                    thisClient.Message.Clear();
                }


                // FindResource throws if no MessageIn resource is found in this window's scope.
                Storyboard sb1 = (Storyboard)FindResource("MessageIn");
                sb1.Begin();
            }
        }

        /// <summary>
        /// Sends the whole text of WirteBox. IPMsg peers go through the client manager singleton. A
        /// NetDog friend gets a new NetDogSendMessage only when SendMessageSock has no entry whose
        /// nowip equals the friend's IP; when one exists, nothing is sent or echoed. Once the
        /// blank-text check passes, the box is cleared in every case.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A freshly created FlowDocument can already hold an empty paragraph, so the text
            // itself is checked before anything is sent.
            if(this.WirteBox.Document.Blocks.Count != 0)
            {
                TextRange textRange = new TextRange(this.WirteBox.Document.ContentStart,this.WirteBox.Document.ContentEnd);
                if (textRange.Text.Trim() == "")
                    return;
                if(thisClient != null)
                {
                    
                    NetDog_Lib.Singleton<NetDog_Ipmsg.IPMsg_ClientMananger>.Instance.SendMessage(thisClient.IP, textRange.Text);
                    ShowMyMessage(textRange.Text);
                }
                else
                {
                    if(NetDogServer.SendMessageSock.Count(o => o.nowip == this.netdogclient.friendInfo.userip) == 0)
                    {
                        NetDog_Core.NetDogSendMessage nds = new NetDog_Core.NetDogSendMessage();
                        ShowMyMessage(textRange.Text);
                        // The text is encoded with Global.Unicode, the same encoding
                        // NetDogLoadMessage uses to decode incoming bytes.
                        nds.SendMessage(this.netdogclient.friendInfo.userip, this.netdogclient.friendInfo.UserID, NetDog_Lib.Global.Unicode.GetBytes(textRange.Text));
                    }
                }
                WirteBox.Document.Blocks.Clear();
             }
           

        }

     
        /// <summary>
        /// Shows and then removes the entries in the static NetDogMessage queue whose ip matches
        /// this friend; netdogclient must be set. ToList takes a snapshot, so the second loop can
        /// remove entries from the shared queue while it walks the copy. Entries for other IPs stay
        /// queued.
        /// </summary>
        public void NetDogLoadMessage()
        {

            if (NetDog.Ipmsg.IpMsg_Client.NetDogMessage.Count(o=>o.ip ==this.netdogclient.friendInfo.userip) > 0)
            {

                var messages = NetDog.Ipmsg.IpMsg_Client.NetDogMessage.Where(o => o.ip == this.netdogclient.friendInfo.userip).ToList();
                for (int i = 0; i < messages.Count(); i++)
                {
                    Run time = new Run(this.netdogclient.friendInfo.NickName + " [" + messages[i].time.ToString() + "]");
                    SolidColorBrush sb = new SolidColorBrush();
                    sb.Color = Color.FromRgb(255, 255, 255);
                    time.Foreground = sb;
                    Image UserHe = new Image();
                    UserHe.IsEnabled = true;
                    // A friend's own avatar bytes are used here instead of netdog.png.
                    UserHe.Source = NetDog_Icon.ByteArrayToBitmapImage(this.netdogclient.friendInfo.userHeand);
                    UserHe.Height = 20;
                    UserHe.Width = 20;
                    UserHe.Margin = new Thickness(0);
                    UserHe.Stretch = System.Windows.Media.Stretch.UniformToFill;
                    InlineUIContainer inlineUIContainer = new InlineUIContainer(UserHe);
                    Paragraph para = new Paragraph(inlineUIContainer);
                    para.Inlines.Add(time);
                    para.Background = new SolidColorBrush(Color.FromRgb(100, 100, 100));
                    para.LineHeight = 24;
                    para.LineStackingStrategy = System.Windows.LineStackingStrategy.BlockLineHeight;
                    ReadMessageBox.Document.Blocks.Add(para);
                    // Incoming bytes are decoded with Global.Unicode to match how Button_Click
                    // encodes outgoing text.
                    para = new Paragraph(new Run(NetDog_Lib.Global.Unicode.GetString(messages[i].message)));
                    para.LineHeight = 1;
                    ReadMessageBox.Document.Blocks.Add(para);
                }

                for (int j = 0; j < messages.Count(); j++)
                {
                    NetDog.Ipmsg.IpMsg_Client.NetDogMessage.Remove(messages[j]);
                }

            }



        }

        /// <summary>
        /// Appends the user's own message with a green header stamped with the current time.
        /// NetDogServer.nc must be assigned, because IsLogin picks the avatar: netdog.png when
        /// logged out, the bytes in NetDogServer.myuserInfo when logged in.
        /// </summary>
        public void ShowMyMessage(string message)
        {
            Run time = new Run("我 [" + DateTime.Now.ToString() + "]");
            SolidColorBrush sb = new SolidColorBrush();
            sb.Color = Color.FromRgb(181, 255, 25);
            time.Foreground = sb;
            Image UserHe = new Image();
            if (!NetDogServer.nc.IsLogin)
            {
                BitmapImage bi = new BitmapImage();
                UserHe.IsEnabled = true;
                bi.BeginInit();
                bi.UriSource = new Uri("netdog.png", UriKind.Relative);
                bi.EndInit();
                UserHe.Source = bi;
            }
            else
            {
                UserHe.Source = NetDog_Icon.ByteArrayToBitmapImage(NetDogServer.myuserInfo.userHeand);
            }
            
            UserHe.Height = 20;
            UserHe.Width = 20;
            UserHe.Margin = new Thickness(0);
            UserHe.Stretch = System.Windows.Media.Stretch.UniformToFill;
            InlineUIContainer inlineUIContainer = new InlineUIContainer(UserHe);
            Paragraph para = new Paragraph(inlineUIContainer);
            para.Inlines.Add(time);
            para.Background = new SolidColorBrush(Color.FromRgb(100, 100, 100));
            para.LineHeight = 24;
            para.LineStackingStrategy = System.Windows.LineStackingStrategy.BlockLineHeight;
            para.Padding = new Thickness(0);
            ReadMessageBox.Document.Blocks.Add(para);
            ReadMessageBox.Document.Blocks.Add(new Paragraph(new Run( message)));

            ReadMessageBox.ScrollToEnd();
        }

        private void WirteBox_KeyDown(object sender, KeyEventArgs e)
        {

          
        }

        /// <summary>
        /// Both keys are read from the current keyboard state, so sending also fires when Ctrl is
        /// pressed while Enter is already held. A dummy sender is passed, which Button_Click
        /// ignores.
        /// </summary>
        private void WirteBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Either Ctrl key with Enter sends. The key is not marked handled, so Enter still
            // reaches the box.
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && Keyboard.IsKeyDown(Key.Enter))
            {
                this.Button_Click(new object(),new RoutedEventArgs());
            }
        }

        /// <summary>
        /// The HwndSource exists only after the native window is created, so the hook is attached
        /// here rather than in the constructor; from then on it sees every message sent to this
        /// window.
        /// </summary>
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            System.Windows.Interop.HwndSource source = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            if (source != null)
            {
                source.AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
            }
        }

        // 处理需要的windows消息
        private const int WM_NCHITTEST = 0x84;// 对消息进行过程处理，指定消息所对应的方法
        /// <summary>
        /// Only WM_NCHITTEST is answered; any other message returns zero with handled left false,
        /// so default processing still runs. Corner zones, agWidth on both axes, are tested before
        /// the bThickness-wide edge strips, so a point near a corner gets the corner value. Example
        /// with Left 100, Top 100, width 300 and height 400: point (105, 108) is within 12 of the
        /// top and left edges and returns 13; (103, 300) is in no corner but within 4 of the left
        /// edge and returns 10; (110, 300) matches no branch and falls through to zero.
        /// </summary>
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {

            switch (msg)
            {//匹配消息id，处理消息
                case WM_NCHITTEST:
                    // The low and high 16 bits of lParam are signed screen coordinates, negative
                    // on a monitor left of or above the primary one.
                    mousePoint.X = (short)(lParam.ToInt64() & 0xFFFF);
                    mousePoint.Y = (short)((lParam.ToInt64() >> 16) & 0xFFFF);

                    if (mousePoint.Y - this.Top <= agWidth && mousePoint.X - this.Left <= agWidth)
                    {
                        handled = true;
                        return new IntPtr(13);
                    }
                    else if (this.ActualHeight + this.Top - mousePoint.Y <= agWidth && mousePoint.X - this.Left <= agWidth)
                    {
                        handled = true;
                        return new IntPtr(16);
                    }
                    else if (mousePoint.Y - this.Top <= agWidth && this.ActualWidth + this.Left - mousePoint.X <= agWidth)
                    {
                        handled = true;
                        return new IntPtr(14);
                    }
                    else if (this.ActualWidth + this.Left - mousePoint.X <= agWidth && this.ActualHeight + this.Top - mousePoint.Y <= agWidth)
                    {
                        handled = true;
                        return new IntPtr(17);
                    }
                    else if (mousePoint.X - this.Left <= bThickness)
                    {
                        handled = true;
                        return new IntPtr(10);
                    }
                    else if (this.ActualWidth + this.Left - mousePoint.X <= bThickness)
                    {
                        handled = true;
                        return new IntPtr(11);
                    }
                    else if (mousePoint.Y - this.Top <= bThickness)
                    {
                        handled = true;
                        return new IntPtr(12);
                    }
                    else if (this.ActualHeight + this.Top - mousePoint.Y <= bThickness)
                    {
                        handled = true;
                        return new IntPtr(15);
                    }
                    break;
            }

            return IntPtr.Zero;
        }
        /// <summary>
        /// agWidth sets the size of the corner zones and bThickness the width of the edge strips
        /// tested in WndProc.
        /// </summary>
        private readonly int agWidth = 12;
        private readonly int bThickness = 4;
        /// <summary>
        /// Overwritten on each hit-test message and only meaningful during that call.
        /// </summary>
        private Point mousePoint = new Point();

        private void Button_Click1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Toggles the video window and does nothing when not logged in; it needs netdogclient. The
        /// first click opens a Video aimed at the friend's IP and, unless SendMessageSock already
        /// has an entry for that IP, sends the friend a text invitation. A second click closes the
        /// window, and v_Closing clears v so the next click opens a new one.
        /// </summary>
        private void camera_Click(object sender, RoutedEventArgs e)
        {
            if(NetDogServer.nc.IsLogin)
            {
                if (v == null)
                {
                    v = new Video();
                    // Subscribed before Show, so closing the video window from its own controls
                    // also resets v.
                    v.Closing += new System.ComponentModel.CancelEventHandler(v_Closing);
                    v.ip = this.netdogclient.friendInfo.userip;
                    v.GoUrl();
                    v.Show();
                    if (NetDogServer.SendMessageSock.Count(o => o.nowip == this.netdogclient.friendInfo.userip) == 0)
                    {
                        NetDog_Core.NetDogSendMessage nds = new NetDog_Core.NetDogSendMessage();
                        nds.SendMessage(this.netdogclient.friendInfo.userip, this.netdogclient.friendInfo.UserID, NetDog_Lib.Global.Unicode.GetBytes("温馨提示:对方已经邀请你视频聊天！如果接受，请打开视频窗口！"));
                    }


                }
                else
                {
                    v.Close();
                }
            }
        }

        private void v_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            v = null;
        }

        /// <summary>
        /// Same toggle as camera_Click, but for a UserShare window and with no notice sent to the
        /// friend.
        /// </summary>
        private void share_Click(object sender, RoutedEventArgs e)
        {
            if (NetDogServer.nc.IsLogin)
            {
                if (us == null)
                {
                    us = new UserShare();
                    us.Closing += new System.ComponentModel.CancelEventHandler(us_Closing);
                    us.ip = this.netdogclient.friendInfo.userip;
                    us.Show();
               

                }
                else
                {
                    us.Close();
                }
            }
        }

        private void us_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            us = null;
        }
    }
}
