/*
 * Keeps unread-message and online-user counters for data binding, raising PropertyChanged whenever
 * either one is set. Callers push notifications in through the public handler methods. Each
 * handler updates a counter and re-raises a plain event, passing an IP or a client object as the
 * event sender. Messages passed to NetDog_MessageGet are also appended to a static list shared by
 * every instance.
 */
using System;
using System.Collections.Generic;
using NetDog_Ipmsg;
using System.ComponentModel;
using NetDog_Core;
namespace NetDog.Ipmsg
{
    /// <summary>
    /// 消息机器人
    /// </summary>
    public class IpMsg_Client:INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so all instances append to and read the same list; nothing here ever removes
        /// entries.
        /// </summary>
        public static List<NetDog_Core.Message> NetDogMessage = new List<NetDog_Core.Message>();


        public event EventHandler UserOnline;
        public event EventHandler UserOffline;
        public event EventHandler UserMessageGet;
        public event EventHandler EventNetDogMessageGet;
        /// <summary>
        /// Public backing field: writing it directly skips the change notification that the
        /// property raises.
        /// </summary>
        public int _UnReadMessage = 0;

        public int UnReadMessage
        {
            get { return _UnReadMessage; }

            set { 
                _UnReadMessage = value;
                NotifyPropertyChanged("UnReadMessage");
            }
        }
        
        private int _OnlineCount = 0;
 
       /// <summary>
        ///  在线用户数量
       /// </summary>
        public int OnLineCount
        {
            get { return _OnlineCount; }
            set { 
                _OnlineCount = value;
                NotifyPropertyChanged("OnLineCount");
            }
        }



        #region 原校内客户端消息
        //校内用户
        public void NetDog_MessageGet(object sender, EventArgs e)
        {
            // The sender must be a NetDog_Core.Message; otherwise the cast throws before anything
            // is recorded.
            NetDogMessage.Add((NetDog_Core.Message)sender);
           
            if (EventNetDogMessageGet != null)
            {
                // Listeners receive the message's ip as sender before the counter rises, so a
                // listener that reads UnReadMessage still sees the old value.
                EventNetDogMessageGet(((NetDog_Core.Message)sender).ip, new EventArgs());
            }
            UnReadMessage++;
        }
 
        #endregion

        #region IP消息客户端消息
        public IpMsg_Client()
        {
            // Goes through the setters, but PropertyChanged cannot have subscribers yet, so the
            // notifications reach no one.
            UnReadMessage = 0;
            OnLineCount = 0;

        }
        /// <summary>
        /// 受到消息时,使得未读消息数量+1
        /// </summary>
        /// <param name="message"></param>
        public void IpMsg_Client_GetMessage(string ip, string message, NetDog_Ipmsg.IpMsg_Client ic)
        {
            if (UserMessageGet != null)
            {
                UserMessageGet(ip, new EventArgs());
            }
            // Ad messages still raise UserMessageGet but leave the unread count unchanged.
            if(!ic.IsAd)
            UnReadMessage += 1;
        }



        /// <summary>
        /// 在线人数发生变化时出发该事件
        /// </summary>
        /// <param name="count"></param>
        public void IpMsg_Client_AddOnlineCount(int count, NetDog_Ipmsg.IpMsg_Client cc)
        {
            // The count is a delta: with 5 users online, a count of 2 gives 7, and a negative
            // count lowers the total.
            OnLineCount += count;

            if (UserOnline != null)
            {
                UserOnline(cc, new EventArgs());
            }
        }

        public void Instance_FriendsExit(int count, NetDog_Ipmsg.IpMsg_Client cc)
        {
            // Nothing stops the total at zero: subtracting more than was added leaves a negative
            // count.
            OnLineCount -= count;
                if (UserOffline != null)
                {
                 UserOffline(cc, new EventArgs());
                }
        }
        #endregion

     

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }


        }
        #endregion
    }

}
