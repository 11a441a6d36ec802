using System;
using System.Windows;

namespace BelsaTra.Utils
{
    /// <summary>
    /// Places a window at a stored position and size, corrected so that it can be used:
    /// a maximized or minimized window is restored first (it would ignore the position),
    /// the size respects the window's minimum and maximum, and the window stays on the screen.
    /// </summary>
    public class ChromeCorrectionHelper
    {
        private readonly Window window;

        public ChromeCorrectionHelper(Window window)
        {
            this.window = window;
        }

        public void PosWindow(int left, int top, int width, int height)
        {
            if (window == null)
            {
                return;
            }

            if (window.WindowState != WindowState.Normal)
            {
                window.WindowState = WindowState.Normal;
            }

            double screenLeft = SystemParameters.VirtualScreenLeft;
            double screenTop = SystemParameters.VirtualScreenTop;
            double screenWidth = SystemParameters.VirtualScreenWidth;
            double screenHeight = SystemParameters.VirtualScreenHeight;

            double newWidth = Math.Min(Math.Max(width, window.MinWidth), Math.Min(window.MaxWidth, screenWidth));
            double newHeight = Math.Min(Math.Max(height, window.MinHeight), Math.Min(window.MaxHeight, screenHeight));
            double newLeft = Math.Max(screenLeft, Math.Min(left, screenLeft + screenWidth - newWidth));
            double newTop = Math.Max(screenTop, Math.Min(top, screenTop + screenHeight - newHeight));

            window.Left = newLeft;
            window.Top = newTop;
            window.Width = newWidth;
            window.Height = newHeight;
        }
    }
}
