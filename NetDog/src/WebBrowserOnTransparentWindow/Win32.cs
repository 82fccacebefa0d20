/*
 * Win32 interop declarations from user32.dll for mapping client coordinates to the screen and for
 * moving and resizing a native window, with the POINT struct they exchange.
 */
using System;
using System.Windows;
using Size = System.Windows.Size;
using Rect = System.Windows.Rect;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace WebBrowserOnTransparentWindow
{
    internal static class Win32
    {
        /// <summary>
        /// lpPoint is passed by ref: it holds client coordinates on entry and is overwritten with
        /// screen coordinates.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

        [DllImport("user32.dll")]
        internal static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);

        // POINT struct for Win32 API function.
        public struct POINT
        {
            public POINT(int x, int y)
            {
                this.X = x;
                this.Y = y;
            }

            /// <summary>
            /// Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 becomes 2
            /// and 3.5 becomes 4.
            /// </summary>
            public POINT(Point pt)
            {
                this.X = System.Convert.ToInt32(pt.X);
                this.Y = System.Convert.ToInt32(pt.Y);
            }

            public int X;
            public int Y;
        }
    }
}
