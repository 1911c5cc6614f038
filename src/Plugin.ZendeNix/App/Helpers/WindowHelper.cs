/*
 * Positions WPF windows on a WinForms Screen. It converts between device pixels from the Screen
 * bounds and WPF units using the ratio of the two APIs' work-area sizes for the primary screen.
 * CenterWindow centres a window on the screen, and LeftWindow fills the screen's left half.
 */
using Plugin.ZendeNix.App.Enums;
using System.Windows.Forms;

namespace Plugin.ZendeNix.App.Helpers
{
    public static class WindowHelper
    {
        public static void CenterWindow(System.Windows.Window window, Screen screen = null)
        {
            if (screen == null)
                screen = Screen.PrimaryScreen;

            var width = screen.Bounds.Width;
            var height = screen.Bounds.Height;
            var top = screen.Bounds.Top;
            var left = screen.Bounds.Left;
            // Example: a screen with top 0 and height 1080 px and a window 600 px tall after
            // conversion gives 0 + (1080 - 600) / 2 = 240 px, truncated to int and converted back
            // to WPF units; a null screen means the primary one.
            window.Top = PixelsToPoints((int)(top + ((height - PointsToPixels(window.Height, Direction.Y)) / 2)), Direction.Y);
            window.Left = PixelsToPoints((int)(left + ((width - PointsToPixels(window.Width, Direction.X)) / 2)), Direction.X);
        }

        public static void LeftWindow(System.Windows.Window window, Screen screen = null)
        {
            if (screen == null)
                screen = Screen.PrimaryScreen;

            var width = screen.Bounds.Width;
            var height = screen.Bounds.Height;


            // Top and left come from the working area, while height and half width come from the
            // full Bounds, so on a 1920 by 1080 screen the window is 960 px wide and 1080 px tall.
            window.Top = PixelsToPoints(screen.WorkingArea.Location.Y, Direction.Y);
            window.Left = PixelsToPoints(screen.WorkingArea.Location.X, Direction.X);
            window.Height = PixelsToPoints(height, Direction.Y);
            window.Width = PixelsToPoints((width / 2), Direction.X);
        }

        /// <summary>
        /// Example: with a WPF work area 1280 units wide and a WinForms working area 1920 px wide
        /// (150% scaling), 960 px becomes 960 * 1280 / 1920 = 640 units; PointsToPixels applies the
        /// inverse ratio.
        /// </summary>
        public static double PixelsToPoints(int pixels, Direction direction)
        {
            if (direction == Direction.X)
                return pixels * System.Windows.SystemParameters.WorkArea.Width / Screen.PrimaryScreen.WorkingArea.Width;
            return pixels * System.Windows.SystemParameters.WorkArea.Height / Screen.PrimaryScreen.WorkingArea.Height;
        }

        public static double PointsToPixels(double wpfPoints, Direction direction)
        {
            if (direction == Direction.X)
                return wpfPoints * Screen.PrimaryScreen.WorkingArea.Width / System.Windows.SystemParameters.WorkArea.Width;
            return wpfPoints * Screen.PrimaryScreen.WorkingArea.Height / System.Windows.SystemParameters.WorkArea.Height;
        }
    }
}
