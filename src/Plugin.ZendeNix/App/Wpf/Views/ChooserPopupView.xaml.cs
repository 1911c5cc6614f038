/*
 * The chooser popup window. Generator pairs it with a ChooserPopupModel holding the three
 * callbacks and with a ChooserPopupViewModel through MvvmFactory.CreateWindow. The window centres
 * itself on the primary screen once loaded.
 */
using Awesome.Iiko.ViewSession.Helpers;
using Plugin.ZendeNix.App.Helpers;
using Plugin.ZendeNix.App.Wpf.Base;
using Plugin.ZendeNix.App.Wpf.Models;
using Plugin.ZendeNix.App.Wpf.ViewModels;
using Plugin.ZendeNix.App.Wpf.Views;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Plugin.ZendeNix.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для ChooserPopupView.xaml
    /// </summary>
    public partial class ChooserPopupView : Window
    {
        public new ChooserPopupViewModel DataContext
        {
            get
            {
                return base.DataContext as ChooserPopupViewModel;
            }

            set
            {
                base.DataContext = value;
            }
        }

        public ChooserPopupView()
        {
            InitializeComponent();

            Loaded += (sender, e) =>
            {
                WindowState = WindowState.Normal;
                WindowHelper.CenterWindow(this, ScreenHelper.GetPrimaryScreen());
            };
        }

        /// <summary>
        /// A close that did not come from a choice leaves Model.IsClosing false and is handled as a
        /// cancel, so onCancel still runs. The model and view model are then disposed, and
        /// DataContext is cleared so no binding keeps them.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (DataContext?.Model.IsClosing == false)
            {
                DataContext?.Model.SelectCancel();
            }

            DataContext.Model.Dispose();
            DataContext.Dispose();
            DataContext = null;
        }

        public static Window Generator(
            Action onCancel,
            Action onZendeNix,
            Action onOtherPay)
        {
            var window = new ChooserPopupView();
            var model = new ChooserPopupModel(onCancel, onZendeNix, onOtherPay);
            var viewModel = new ChooserPopupViewModel();
            return MvvmFactory.CreateWindow(model, viewModel, window);
        }
    }
}
