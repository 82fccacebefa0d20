/*
 * List entry control for a friend; its public fields carry the list index, client objects, panel
 * and group tied to it, and callers set them after construction.
 */
using System.Windows;
using System.Windows.Controls;
using NetDog_Ipmsg;
using NetDog_Lib;


using NetDog_Core;
namespace NetDog
{
    /// <summary>
    /// Friend_item.xaml 的交互逻辑
    /// </summary>
    public partial class Friend_item : UserControl
    {
        public int ListId;
        public NetDog_Ipmsg.IpMsg_Client thisclient;
        public StackPanel thispanel;
        public NetDogFriend_Class netdogclient;

        public NetDog_Group ng;
        public bool Messageing = false;


        public bool _isselect;
        /// <summary>
        /// Plain wrapper over the public _isselect field; setting it raises no change notification.
        /// </summary>
        public bool IsSelect
        {
            get { return _isselect; }
            set { _isselect = value; }
        }

        public Friend_item()
        {
            this.InitializeComponent();
        }


    }
}
