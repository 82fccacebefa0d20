/*
 * Window that shows a remote video page for one peer by hosting a Windows Forms WebBrowser over
 * the WPF window. The page address carries the peer's IP as a query value. Callers set ip and then
 * call GoUrl; the title-bar handlers drag, minimize or close the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

using WebBrowserOnTransparentWindow;
using System.Windows.Forms;

using Url = System.String;

namespace NetDog
{
    public partial class Video : Window
    {
        /// <summary>
        /// Must be set before GoUrl. A null ip concatenates as empty, giving an address ending in
        /// "?IP=".
        /// </summary>
        public string ip;
        public Video()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void GoUrl()
        {
            // The overlay is built around the element W, and the browser becomes the child of its
            // WindowsFormsHost.
            WebBrowserOverlay overlay = new WebBrowserOverlay(W);
            System.Windows.Forms.WebBrowser web = new System.Windows.Forms.WebBrowser();
            // The base comes from the NETDOG_VIDEO environment variable when set, otherwise from
            // the built-in default. The query is appended as is, so a base ending in "page"
            // becomes "page?IP=" followed by ip.
            web.Navigate((Environment.GetEnvironmentVariable("NETDOG_VIDEO") ?? "http://172.16.145.1/NetDogVideo/") + "?IP=" + ip);
            overlay.WindowsFormsHost.Child = web;
        }




        private void NetDog_BasicForm_CloseButtonClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void NetDog_BasicForm_WindowsMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void NetDog_BasicForm_SmallButtonClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

    }
}
