/*
 * A plain window with no model or view model, placed with WindowHelper.LeftWindow on the screen
 * numbered 1 once loaded. ChooserPopupModel.SelectZendeNix opens it through the second view
 * controller.
 */
using Awesome.Iiko.ViewSession.Helpers;
using Plugin.ZendeNix.App.Helpers;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media.Effects;

namespace Plugin.ZendeNix.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для BlackGuestPopupView.xaml
    /// </summary>
    public partial class BlackGuestPopupView : Window
    {
        public BlackGuestPopupView()
        {
            InitializeComponent();

            Loaded += (sender, e) =>
            {
                WindowState = WindowState.Normal;
                WindowHelper.LeftWindow(this, ScreenHelper.GetScreenWithNumber(1));
            };
        }

        internal static Window Generator()
        {
            return new BlackGuestPopupView();
        }
    }
}
