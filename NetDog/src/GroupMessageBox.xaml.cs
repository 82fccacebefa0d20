/*
 * Shows a chat history for one peer held in `thisClient` and lets the user add their own lines to
 * it, with custom drag, minimize, close and edge-resize handling. A caller assigns `thisClient`,
 * then calls `Init` to fill the header and `loadmessage` to move the peer's queued messages into
 * `ReadMessageBox`. The send button or Ctrl+Enter takes the text from `WirteBox` and appends it
 * through `ShowMyMessage`. `OnSourceInitialized` installs `WndProc` as a hook, and `WndProc`
 * answers WM_NCHITTEST so that the window's corners and edges act as resize handles. `loadmessage`
 * empties the peer's `Message` list, so each call shows only messages queued since the last call.
 */
using NetDog_Ipmsg;
using System.Windows.Media.Animation;

namespace NetDog {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Interop;

    public partial class GroupMessageBox : Window {
        /// <summary>
        /// Win32 message id that Windows sends to ask which part of the window lies under the
        /// pointer.
        /// </summary>
        private const int WM_NCHITTEST = 0x0084;
        /// <summary>
        /// Size of the square corner zones used for diagonal resizing, in the same units that
        /// `WndProc` compares against `Left` and `Top`.
        /// </summary>
        private readonly int agWidth = 12;
        /// <summary>
        /// Width of the edge bands used for one-directional resizing, checked only after the corner
        /// zones have not matched.
        /// </summary>
        private readonly int bThickness = 4;
        /// <summary>
        /// Scratch point that each hit test overwrites. It holds no state between messages.
        /// </summary>
        private Point mousePoint = new Point();

        /// <summary>
        /// 构造函数
        /// </summary>
        public GroupMessageBox() {
            InitializeComponent();
        }

        /// <summary>
        /// 初始化函数
        /// </summary>
        public void Init() {
            // With no client assigned, the header labels keep their XAML content.
            if (thisClient != null) {

                NickName.Content = thisClient.User_NickName + "(" + thisClient.IP + ")";
                if (!thisClient.IsFerQ)
                    qianming.Content = "飞鸽传书（IPMSG)用户.";
                else
                    qianming.Content = "飞秋(FeiQ)用户";
            }
        }

        /// <summary>
        /// Must be set before `Init` or `loadmessage`, because both methods silently do nothing
        /// while it is null.
        /// </summary>
        public IpMsg_Client thisClient;
        /// <summary>
        /// 按住标题栏拖动窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetDog_BasicForm_WindowsMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // `DragMove` requires the left button to be down, which is why it is called only from
            // a left-button-down handler.
            this.DragMove();
        }
        /// <summary>
        /// 最小化按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetDog_BasicForm_SmallButtonClick(object sender, MouseButtonEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// 关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NetDog_BasicForm_CloseButtonClick(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// The sender passed to handlers is the boxed count of pending messages, not this window.
        /// </summary>
        public event EventHandler ReadMessage;
        /// <summary>
        /// 加载消息记录
        /// </summary>
        public void loadmessage()
        {
            if (thisClient != null)
            {
                if (ReadMessage != null)
                {
                    // Raised before the list is rendered and cleared, so handlers still see the
                    // count of messages about to be shown.
                    ReadMessage(thisClient.Message.Count, new EventArgs());
                }
                // Each message becomes two blocks: a header paragraph (icon, nickname and time in
                // white on gray) and a paragraph with the message body.
                for (int i = 0; i < thisClient.Message.Count; i++)
                {
                    MessageInfo messageInfo = thisClient.Message[i];
                    Run inrun = new Run(thisClient.User_NickName + " [" + messageInfo.MessageTime.ToString() + "]");
                    SolidColorBrush brush = new SolidColorBrush();
                    brush.Color = Color.FromRgb(255, 255, 255);
                    inrun.Foreground = brush;
                    Image img = new Image();
                    img.IsEnabled = true;
                    BitmapImage imgsource = new BitmapImage();
                    imgsource.BeginInit();
                    imgsource.UriSource = new Uri("netdog.png", UriKind.Relative);
                    imgsource.EndInit();
                    img.Source = imgsource;
                    img.Height = 20;
                    img.Width = 20;
                    img.Margin = new Thickness(0);
                    img.Stretch = Stretch.UniformToFill;

                    InlineUIContainer image = new InlineUIContainer(img);
                    Paragraph paragraph = new Paragraph(image);
                    paragraph.Inlines.Add(inrun);
                    paragraph.Background = new SolidColorBrush(Color.FromRgb(100, 100, 100));
                    paragraph.LineHeight = 24;
                    // BlockLineHeight forces every line to exactly 24 units, which matches the
                    // header height to the 20×20 icon.
                    paragraph.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
                    ReadMessageBox.Document.Blocks.Add(paragraph);
                    Run run = new Run(messageInfo.Message);

                    paragraph = new Paragraph(run);
                    paragraph.LineHeight = 1;
                    ReadMessageBox.Document.Blocks.Add(paragraph);

                }
                ReadMessageBox.ScrollToEnd();
                // Clearing the list after rendering means a second call does not repeat messages
                // that are already on screen.
                thisClient.Message.Clear();
                // `FindResource` throws if no resource named "MessageIn" is found in the window's
                // resource lookup.
                Storyboard story = this.FindResource("MessageIn") as Storyboard;
                story.Begin();
            }
        }


        /// <summary>
        /// 监听输入框，如果内容不为空，按下send按钮，那么发送信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {

            // The text is trimmed only for the emptiness test. Whitespace-only input is discarded
            // without being shown, and the box is cleared in both cases.
            if (WirteBox.Document.Blocks.Count != 0)
            {
                TextRange range = new TextRange(WirteBox.Document.ContentStart,
                    WirteBox.Document.ContentEnd);
                if (range.Text.Trim() != "")
                    this.ShowMyMessage(range.Text);
                WirteBox.Document.Blocks.Clear();
            }
        }
        /// <summary>
        /// 客户端，发送方，显示自己的发送的信息
        /// </summary>
        /// <param name="message"></param>
        public void ShowMyMessage(String message)
        {

            // Uses the local clock at display time and a green header color, which visually
            // separates the user's own lines from the white headers of received messages.
            Run run = new Run("我 [" + System.DateTime.Now.ToString() + "]");
            SolidColorBrush brush = new SolidColorBrush();
            brush.Color = Color.FromRgb(0xb5, 0xff, 0x19);
            run.Foreground = brush;
            Image img = new Image();
            img.IsEnabled = true;
            BitmapImage imgsource = new BitmapImage();
            imgsource.BeginInit();
            imgsource.UriSource = new Uri("netdog.png", UriKind.Relative);
            imgsource.EndInit();
            img.Source = imgsource;
            img.Height = 20;
            img.Width = 20;
            img.Margin = new Thickness(0);
            img.Stretch = Stretch.UniformToFill;
            InlineUIContainer image = new InlineUIContainer(img);
            Paragraph paragraph = new Paragraph(image);
            paragraph.Inlines.Add(run);
            paragraph.Background = new SolidColorBrush(Color.FromRgb(100, 100, 100));
            paragraph.LineHeight = 24;
            paragraph.LineStackingStrategy = LineStackingStrategy.BlockLineHeight;
            paragraph.Padding = new Thickness(0);
            ReadMessageBox.Document.Blocks.Add(paragraph);
            // The body paragraph gets default formatting, unlike `loadmessage`, which sets a
            // LineHeight on its body paragraphs.
            ReadMessageBox.Document.Blocks.Add(new Paragraph(new Run(message)));
            ReadMessageBox.ScrollToEnd();
        }

        private void WirteBox_KeyDown(object sender, KeyEventArgs e)
        {

        }
         /// <summary>
         /// 组合键Ctrl+Enter发送信息
         /// </summary>
         /// <param name="sender"></param>
         /// <param name="e"></param>
        private void WirteBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Checks live key state, so either Ctrl key must be held when Enter is pressed. The
            // event is not marked handled, so the Enter still reaches the box.
            if ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && Keyboard.IsKeyDown(Key.Return))
            {
                // `Button_Click` ignores its arguments, so placeholder sender and event arguments
                // are enough.
                Button_Click(new object(), new RoutedEventArgs());
            }
        }
        
        /// <summary>
        /// 控制聊天窗口拖拉效果
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            // The window handle first exists at this point, so installing the hook any earlier
            // would find no `HwndSource`.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            if (source != null)
            {
                source.AddHook(WndProc);
            }
        }
        protected virtual IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_NCHITTEST:
                    // The low 16 bits hold the screen X coordinate, and the cast to short keeps
                    // negative values for monitors to the left of the primary one.
                    mousePoint.X = (short)(lParam.ToInt32() & 0xffff);
                    mousePoint.Y = lParam.ToInt32() >> 16;
                    // Corners are tested before edges, so a point within 12 units of two sides
                    // resizes diagonally. For example, with `Top` 100 and `Left` 200, a pointer at
                    // (205, 108) matches this top-left case.
                    if ((mousePoint.Y - Top <= agWidth) && (mousePoint.X - Left <= agWidth))
                    {

                        handled = true;
                        // The Win32 hit-test code for the top-left corner. The other returns
                        // follow the same pattern for bottom-left, top-right and bottom-right.
                        return (IntPtr)13;
                    }
                    else if ((Top + ActualHeight - mousePoint.Y <= agWidth) && (mousePoint.X - Left <= agWidth))
                    {

                        handled = true;
                        return (IntPtr)16;
                    }
                    else if ((mousePoint.Y - Top <= agWidth) && (Left + ActualWidth - mousePoint.X <= agWidth))
                    {

                        handled = true;
                        return (IntPtr)14;
                    }
                    else if ((Left + ActualWidth - mousePoint.X <= agWidth) && (Top + ActualHeight - mousePoint.Y <= agWidth))
                    {

                        handled = true;
                        return (IntPtr)17;
                    }
                    else if (mousePoint.X - Left <= bThickness)
                    {

                        handled = true;
                        return (IntPtr)10;
                    }
                    else if (Left + ActualWidth - mousePoint.X <= bThickness)
                    {

                        handled = true;
                        return (IntPtr)11;
                    }
                    else if (mousePoint.Y - Top <= bThickness)
                    {

                        handled = true;
                        return (IntPtr)12;
                    }
                    else if (Top + ActualHeight - mousePoint.Y <= bThickness)
                    {

                        handled = true;
                        return (IntPtr)15;
                    }
                    else
                    {
                        // Leaving `handled` false passes the message on, so the rest of the window
                        // is hit-tested normally.
                        return IntPtr.Zero;
                    }
                default:
                    return IntPtr.Zero;
            }
        }

        /// <summary>
        /// 点击x关闭聊天窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
