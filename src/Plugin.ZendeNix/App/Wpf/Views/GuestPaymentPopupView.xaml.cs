/*
 * The guest-facing payment window, shown on the screen numbered 1. Generator builds a
 * GuestPaymentPopupModel from the order details and QR link and pairs it with a
 * GuestPaymentPopupViewModel through MvvmFactory.CreateWindow. The model starts in its waiting
 * look, and its paid or cancelled looks close this window after six seconds.
 */
using Awesome.Iiko.ViewSession.Helpers;
using Plugin.ZendeNix.App.Helpers;
using Plugin.ZendeNix.App.Wpf.Base;
using Plugin.ZendeNix.App.Wpf.Models;
using Plugin.ZendeNix.App.Wpf.ViewModels;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Plugin.ZendeNix.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для GuestPaymentPopupView.xaml
    /// </summary>
    public partial class GuestPaymentPopupView : Window
    {
        public new GuestPaymentPopupViewModel DataContext
        {
            get
            {
                return base.DataContext as GuestPaymentPopupViewModel;
            }

            set
            {
                base.DataContext = value;
            }
        }

        public GuestPaymentPopupView()
        {
            InitializeComponent();

            Loaded += (sender, e) =>
            {
                WindowState = WindowState.Normal;
                WindowHelper.LeftWindow(this, ScreenHelper.GetScreenWithNumber(1));
            };
        }

        /// <summary>
        /// When closing runs, including after the model's delayed close, the model and view model
        /// are disposed. The null checks let this run even if DataContext was never set or is
        /// already cleared.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            DataContext?.Model?.Dispose();
            DataContext?.Dispose();
            DataContext = null;
        }

        public static Window Generator(
            string companyName,
            int orderNumber,
            DateTime createTime,
            decimal price,
            string qrLink)
        {
            var window = new GuestPaymentPopupView();
            var model = new GuestPaymentPopupModel
            (
                companyName,
                orderNumber,
                createTime,
                price,
                qrLink
            );
            var viewModel = new GuestPaymentPopupViewModel();
            return MvvmFactory.CreateWindow(model, viewModel, window);
        }
    }
}
