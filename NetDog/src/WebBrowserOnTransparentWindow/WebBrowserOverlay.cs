/*
 * Puts a WindowsFormsHost in a separate window that has no border, no resizing and no taskbar
 * entry, owned by the window that contains the target element, and keeps that window over the
 * element. The constructor needs the element to already be inside a Window, because GetWindow
 * supplies the owner. If the owner isn't loaded yet, attaching waits for its Loaded event. Each
 * move of the owner and each resize of the element recomputes the element's screen rectangle in
 * pixels and moves the overlay there. Closing the owner closes the overlay.
 */
using System;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using System.Windows.Media;

namespace WebBrowserOnTransparentWindow
{
    /// <summary>
    /// 透明窗口里WindowsFormsHost画不出来, 所以在元素上面盖一个普通窗口来放它, 随元素移动和缩放
    /// </summary>
    public class WebBrowserOverlay
    {
        private FrameworkElement placementTarget;
        private Window owner;
        private Window form = new Window();
        private WindowsFormsHost wfh = new WindowsFormsHost();

        public WindowsFormsHost WindowsFormsHost
        {
            get { return wfh; }
        }

        public WebBrowserOverlay(FrameworkElement placementTarget)
        {
            this.placementTarget = placementTarget;
            // Must be non-null: the element has to be inside a Window already, because
            // owner.IsLoaded is read next.
            owner = Window.GetWindow(placementTarget);
            form.WindowStyle = WindowStyle.None;
            form.ResizeMode = ResizeMode.NoResize;
            form.ShowInTaskbar = false;
            form.Content = wfh;
            if (owner.IsLoaded)
                Attach();
            else
                owner.Loaded += delegate { Attach(); };
        }

        private void Attach()
        {
            // With Owner set, the overlay stays above its owner and minimizes with it.
            form.Owner = owner;
            form.Show();
            owner.LocationChanged += delegate { OnSizeLocationChanged(); };
            placementTarget.SizeChanged += delegate { OnSizeLocationChanged(); };
            owner.Closed += delegate { form.Close(); };
            OnSizeLocationChanged();
        }

        private void OnSizeLocationChanged()
        {
            HwndSource ownerSource = (HwndSource)PresentationSource.FromVisual(owner);
            HwndSource formSource = (HwndSource)PresentationSource.FromVisual(form);
            // Does nothing until both windows have a handle.
            if (ownerSource == null || formSource == null)
                return;
            // WPF sizes are in device-independent units, and TransformToDevice scales them to
            // pixels. At 150% scaling, a 200-unit-wide element becomes 300 pixels.
            Matrix toDevice = ownerSource.CompositionTarget.TransformToDevice;
            Point offset = toDevice.Transform(placementTarget.TranslatePoint(new Point(), owner));
            Point size = toDevice.Transform(new Point(placementTarget.ActualWidth, placementTarget.ActualHeight));
            Win32.POINT screenLocation = new Win32.POINT(offset);
            // The offset is relative to the owner's client area, so it is converted to screen
            // coordinates before MoveWindow.
            Win32.ClientToScreen(ownerSource.Handle, ref screenLocation);
            Win32.POINT screenSize = new Win32.POINT(size);
            Win32.MoveWindow(formSource.Handle, screenLocation.X, screenLocation.Y, screenSize.X, screenSize.Y, true);
        }
    }
}
