/*
 * Settings window that edits an IxrivelUser object and the IP list kept by the IPMsg client
 * manager singleton. The caller assigns myconfig and calls init to fill the controls, and the save
 * button copies the values back, writes the object to disk and closes. IP entries change in the
 * manager at once, whether or not the settings are saved.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NetDog.ResMananger;
using System.Windows.Documents;
using NetDog_Lib;

namespace NetDog
{
    public partial class UserConfig : Window
    {
        public IxrivelUser myconfig ;
        public UserConfig()
        {
            InitializeComponent();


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

        /// <summary>
        /// myconfig must be assigned before this call; passwords go to the PasswordBox controls and
        /// the rest to text boxes.
        /// </summary>
        public void init()
        {
            this.BBS.Text = myconfig.BBS;
            this.BBSPass.Password = myconfig.BBSPass;
            this.Feion.Password = myconfig.Feion;
            this.PhoneNo.Text = myconfig.Phone;
            this.Xuehao.Text = myconfig.xuehao;
            this.MysisePass.Password = myconfig.MysisePass;
        }

        /// <summary>
        /// Writes myconfig with BinaryFormatter to myconfig.dog in the current working directory,
        /// and FileMode.Create replaces any earlier file. The object's type must be marked
        /// serializable or Serialize throws.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {

            myconfig.BBS = this.BBS.Text; 
            myconfig.BBSPass = this.BBSPass.Password;
            myconfig.Feion =this.Feion.Password;
            myconfig.Phone =this.PhoneNo.Text;
            myconfig.xuehao =this.Xuehao.Text;
            myconfig.MysisePass = this.MysisePass.Password;
            System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            System.IO.Stream stream = new System.IO.FileStream(".\\myconfig.dog", System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None);
            formatter.Serialize(stream, myconfig);
            stream.Close();
            this.Close();
        }

        private void AddIP_Click(object sender, RoutedEventArgs e)
        {
            // Only text that passes IsIP is added, first to the manager and then as a TextBlock
            // whose text delIP_Click later reads back.
            if (this.ip.Text != null && this.ip.Text != "" && IsIP(this.ip.Text))
            {
                Singleton<NetDog_Ipmsg.IPMsg_ClientMananger>.Instance.ifm.AddIP(this.ip.Text);
                this.IPList.Items.Add(new TextBlock(new Run(this.ip.Text)));
            }
            else
            {
                MessageBox.Show("请填写完毕，并且符合正规IP格式");
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (Singleton<NetDog_Ipmsg.IPMsg_ClientMananger>.Instance.ifm != null)
            {
                foreach (var iptem in Singleton<NetDog_Ipmsg.IPMsg_ClientMananger>.Instance.ifm.ip.IP)
                {
                    this.IPList.Items.Add(new TextBlock(new Run(iptem)));
                }
            }
        }

        private void delIP_Click(object sender, RoutedEventArgs e)
        {
            if (this.IPList.SelectedItem != null)
            {
                Singleton<NetDog_Ipmsg.IPMsg_ClientMananger>.Instance.ifm.DelIP((this.IPList.SelectedItem as TextBlock).Text);
                this.IPList.Items.Remove(this.IPList.SelectedItem);
            }
        }
        /// <summary>
        /// 检查IP地址格式
        /// </summary>
        public static bool IsIP(string ip)
        {

            return System.Text.RegularExpressions.Regex.IsMatch(ip, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
        }
    }
}
