/*
 * Code-behind for a borderless window whose title bar is the NetDog_BasicForm control. The three
 * handlers, named for that control's events, drag, minimize or close this window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace NetDog
{
    public partial class BBS : Window
    {
        public BBS()
        {
            InitializeComponent();
        }

        private void NetDog_BasicForm_WindowsMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button held down. That holds here because this runs
            // from a left-button-down event.
            this.DragMove();
        }

        private void NetDog_BasicForm_SmallButtonClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void NetDog_BasicForm_CloseButtonClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }
    }
}
