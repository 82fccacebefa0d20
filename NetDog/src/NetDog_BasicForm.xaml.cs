/*
 * Reusable title-bar control that raises its own events for dragging, minimizing and closing
 * instead of acting on a window, so each host decides what those actions do. Three private mouse
 * handlers forward the original sender and arguments unchanged to the matching public event, and
 * do nothing when nothing has subscribed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace NetDog
{
    public partial class NetDog_BasicForm : UserControl
    {
        public event MouseButtonEventHandler WindowsMouseLeftButtonDown;
        public event MouseButtonEventHandler SmallButtonClick;
        public event MouseButtonEventHandler CloseButtonClick;
        public NetDog_BasicForm()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.WindowsMouseLeftButtonDown != null)
                this.WindowsMouseLeftButtonDown(sender, e);
        }

        private void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.SmallButtonClick != null)
            {
                this.SmallButtonClick(sender, e);
            }
        }

        private void image3_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.CloseButtonClick != null)
            {
                this.CloseButtonClick(sender, e);
            }
        }
    }
}
