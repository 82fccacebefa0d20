/*
 * Builds three lists of Friend_item rows in LanPanel, FriendPanel and GroupPanel, for LAN IPMSG
 * users, NetDog friends and NetDog groups, and opens one chat window per contact. The constructor
 * fills the lists from a locked snapshot of the IPMSG client list and from NetDogServer's friend
 * and group lists. After that, the public handlers with EventHandler signatures add, remove and
 * update rows. An incoming message either reloads the chat window that is already open or paints
 * the row orange as unread. The boxes dictionary links rows to open windows, and each window
 * removes its own entry when it closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NetDog_Ipmsg;
using NetDog_Lib;

namespace NetDog
{
    /// <summary>
    /// 好友窗口: 局域网用户, NetDog好友和群, 双击打开聊天窗口
    /// </summary>
    public partial class NetDog_FriendsFrom : Window
    {
        /// <summary>
        /// Re-raised with the same sender and arguments whenever an open UserMessageBox raises its
        /// own ReadMessage, so listeners subscribe here instead of to each chat window.
        /// </summary>
        public event EventHandler ReadMessage;

        /// <summary>
        /// 已经打开的聊天窗口, 每个用户(或群)一个
        /// </summary>
        private Dictionary<object, Window> boxes = new Dictionary<object, Window>();

        public NetDog_FriendsFrom()
        {
            InitializeComponent();
            List<IpMsg_Client> lan;
            // Clients is also changed by the IPMSG receive thread, which locks the same list. It
            // is copied under that lock, and rows are built from the copy outside it.
            lock (Singleton<IPMsg_ClientMananger>.Instance.Clients)
                lan = Singleton<IPMsg_ClientMananger>.Instance.Clients.ToList();
            foreach (IpMsg_Client c in lan)
                AddUser(c, new EventArgs());
            if (NetDogServer.FriendList != null)
            {
                foreach (NetDogFriend_Class f in NetDogServer.FriendList)
                {
                    Friend_item item = NewItem(FriendPanel, f.friendInfo.NickName, f.friendInfo.userip);
                    item.netdogclient = f;
                    item.UserHead.Source = NetDog_Icon.ByteArrayToBitmapImage(f.friendInfo.userHeand);
                    // The friend is fully opaque if either the stored info or the friend object
                    // reports online; otherwise it is dimmed to half.
                    item.Opacity = f.friendInfo.IsOnline || f.IsOnline ? 1 : 0.5;
                    // Marked unread when any pending NetDog message carries this friend's IP.
                    Mark(item, NetDog.Ipmsg.IpMsg_Client.NetDogMessage.Any(o => o.ip == f.friendInfo.userip));
                }
            }
            if (NetDogServer.ng != null)
            {
                // Group rows show the member count in the IP label, so a group with 5 members
                // shows "5人". They keep the group in ng, which Open uses to tell groups from
                // people.
                foreach (NetDog_Group g in NetDogServer.ng)
                    NewItem(GroupPanel, g.GroupName, g.Members.Count + "人").ng = g;
            }
        }

        private Friend_item NewItem(StackPanel panel, string name, string ip)
        {
            Friend_item item = new Friend_item();
            item.UserName.Text = name;
            item.ip.Content = ip;
            item.thispanel = panel;
            // Set from the child count before the row is added, so the first row in a panel gets
            // 0.
            item.ListId = panel.Children.Count;
            item.MouseDoubleClick += new MouseButtonEventHandler(item_MouseDoubleClick);
            panel.Children.Add(item);
            return item;
        }

        private Friend_item Find(StackPanel panel, Func<Friend_item, bool> match)
        {
            // Returns the first matching row, or null if none matches; children that are not
            // Friend_item are skipped.
            return panel.Children.OfType<Friend_item>().FirstOrDefault(match);
        }

        /// <summary>
        /// 标记未读消息
        /// </summary>
        private void Mark(Friend_item item, bool unread)
        {
            // Passing false clears both the flag and the orange background.
            item.Messageing = unread;
            item.border.Background = unread ? Brushes.Orange : null;
        }

        public void AddUser(object sender, EventArgs e)
        {
            IpMsg_Client c = (IpMsg_Client)sender;
            // Matches by object reference, so repeated entry events for the same IpMsg_Client add
            // no second row.
            if (Find(LanPanel, o => o.thisclient == c) == null)
            {
                Friend_item item = NewItem(LanPanel, c.User_NickName, c.IP);
                item.thisclient = c;
                item.UserHead.Source = NetDog_Icon.ReadIcon("netdog.png");
                // A new row starts unread if the client already has stored messages.
                Mark(item, c.Message.Count > 0);
            }
        }

        public void DelUser(object sender, EventArgs e)
        {
            // sender must be the same IpMsg_Client object that was passed to AddUser.
            Friend_item item = Find(LanPanel, o => o.thisclient == sender);
            if (item != null)
                LanPanel.Children.Remove(item);
        }

        public void NetDog_Online(object sender, EventArgs e)
        {
            // sender is cast to a user ID string. Every FriendPanel row has netdogclient set by
            // the constructor. Coming online also refreshes the IP label from friendInfo.
            Friend_item item = Find(FriendPanel, o => o.netdogclient.friendInfo.UserID == (string)sender);
            if (item != null)
            {
                item.Opacity = 1;
                item.ip.Content = item.netdogclient.friendInfo.userip;
            }
        }

        /// <summary>
        /// 局域网消息: 聊天窗口开着就载入, 否则标记未读; 广告用户的窗口直接弹出
        /// </summary>
        public void GetMessage(object sender, EventArgs e)
        {
            // LAN rows are matched by the IP string passed as sender; an unknown IP is ignored.
            Friend_item item = Find(LanPanel, o => o.thisclient.IP == (string)sender);
            if (item == null)
                return;
            Window box;
            // An open window reloads its messages instead of marking the row. A sender flagged as
            // ad gets its window opened at once, and any other sender's row turns orange until it
            // is opened.
            if (boxes.TryGetValue(item.thisclient, out box))
                ((UserMessageBox)box).loadmessage();
            else if (item.thisclient.IsAd)
                Open(item);
            else
                Mark(item, true);
        }

        public void NetDog_GetMessage(object sender, EventArgs e)
        {
            // NetDog friends are matched by IP. Unlike LAN messages, there is no automatic opening
            // here.
            Friend_item item = Find(FriendPanel, o => o.netdogclient.friendInfo.userip == (string)sender);
            if (item == null)
                return;
            Window box;
            if (boxes.TryGetValue(item.netdogclient, out box))
                ((UserMessageBox)box).NetDogLoadMessage();
            else
                Mark(item, true);
        }

        private void item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Open((Friend_item)sender);
        }

        private void Open(Friend_item item)
        {
            // The key is whichever of client, friend or group is set, checked in that order. A
            // double-click and an incoming ad message therefore map to the same dictionary entry.
            object key = (object)item.thisclient ?? (object)item.netdogclient ?? item.ng;
            Window box;
            if (boxes.TryGetValue(key, out box))
            {
                // Opening a contact that already has a window only brings that window forward.
                box.Activate();
                return;
            }
            // The unread mark is cleared because the new window loads the stored messages.
            Mark(item, false);
            if (item.ng != null)
            {
                GroupMessageBox g = new GroupMessageBox();
                g.Init();
                g.NickName.Content = item.ng.GroupName;
                box = g;
            }
            else
            {
                UserMessageBox u = new UserMessageBox();
                // A LAN row supplies only thisClient and a friend row only netdogclient; the other
                // value is null. Both are set before Init runs.
                u.thisClient = item.thisclient;
                u.netdogclient = item.netdogclient;
                u.Init();
                u.ReadMessage += delegate(object o, EventArgs ex)
                {
                    if (ReadMessage != null)
                        ReadMessage(o, ex);
                };
                box = u;
            }
            // Closed removes the entry, so the next open creates a new window instead of
            // activating a closed one.
            boxes[key] = box;
            box.Closed += delegate { boxes.Remove(key); };
            box.Show();
            // Messages load only after Show; group windows load nothing here.
            if (item.thisclient != null)
                ((UserMessageBox)box).loadmessage();
            else if (item.netdogclient != null)
                ((UserMessageBox)box).NetDogLoadMessage();
        }

        private void Tab_Checked(object sender, RoutedEventArgs e)
        {
            // Returns while the panels are not yet assigned, which can happen when a tab becomes
            // checked during InitializeComponent.
            if (LanPanel == null)
                return;
            // Only the panel that matches the checked tab stays visible.
            LanPanel.Visibility = sender == Tab1 ? Visibility.Visible : Visibility.Collapsed;
            FriendPanel.Visibility = sender == Tab2 ? Visibility.Visible : Visibility.Collapsed;
            GroupPanel.Visibility = sender == Tab3 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void NetDog_BasicForm_WindowsMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove moves the window while the left button stays pressed.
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
    }
}
