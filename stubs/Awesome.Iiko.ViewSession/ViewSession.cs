// Stand-in for Awesome.Iiko.ViewSession (not served by any registry): shows a plug-in's WPF window on its own STA
// UI thread and waits until it closes. No WPF type stands in a field or a member signature here, so the class loads
// where WPF is missing (Mono); a window is touched only once a factory has made one.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace Awesome.Iiko.ViewSession
{
    public interface IViewSession
    {
        /// <summary>The window shown now, or null.</summary>
        object CurrentView { get; }

        /// <summary>Shows the window that <paramref name="factory"/> makes; returns when it closes.</summary>
        void ShowView(Func<object> factory);

        /// <summary>Closes the window shown now, if any.</summary>
        void Close();
    }

    public sealed class ViewSession : IViewSession
    {
        public static void Initialize()
        {
        }

        public static void Shutdown()
        {
        }

        public object CurrentView { get; private set; }

        public void ShowView(Func<object> factory)
        {
            ExceptionDispatchInfo error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    CurrentView = factory();
                    ShowDialog(CurrentView);
                }
                catch (Exception exception)
                {
                    error = ExceptionDispatchInfo.Capture(exception);
                }
                finally
                {
                    CurrentView = null;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            error?.Throw();
        }

        public void Close()
        {
            var view = CurrentView;
            if (view != null)
            {
                CloseWindow(view);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowDialog(object view) => ((System.Windows.Window)view).ShowDialog();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CloseWindow(object view)
        {
            var window = (System.Windows.Window)view;
            window.Dispatcher.BeginInvoke(new Action(window.Close));
        }
    }
}

namespace Awesome.Iiko.ViewSession.Helpers
{
    public static class ScreenHelper
    {
        public static Screen GetPrimaryScreen() => Screen.PrimaryScreen;

        /// <summary>The screen with this number, counting from 0, or null.</summary>
        public static Screen GetScreenWithNumber(int number) => Screen.AllScreens.ElementAtOrDefault(number);

        public static Screen GetScreen(Func<Screen, bool> predicate) => Screen.AllScreens.FirstOrDefault(predicate);
    }
}
