/*
 * Window whose code-behind only handles three title-bar events declared in its XAML: close the
 * window, minimize it, or drag it with the mouse.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NetDog_Lib;
using System.Windows.Threading;
namespace NetDog
{
    /// <summary>
    /// Calendar.xaml 的交互逻辑
    /// </summary>
    public partial class Calendar : Window
    {
        public Calendar()
        {
            this.InitializeComponent();
        }

        private void NetDog_BasicForm_CloseButtonClick(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void NetDog_BasicForm_WindowsMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left mouse button is held down, which is why it runs
            // from the mouse-down handler; called at any other time it throws
            // InvalidOperationException.
            this.DragMove();
        }

        private void NetDog_BasicForm_SmallButtonClick(object sender, MouseButtonEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
    }
}
