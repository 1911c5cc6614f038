/*
 * The waiting-for-payment window, centred on the primary screen. Generator passes the order,
 * payment sum, point of sale, operation service, view manager and the cancel, online and offline
 * callbacks to a WaitPaymentPopupModel. It then wires that model to a WaitPaymentPopupViewModel
 * through MvvmFactory.CreateWindow. Closing the window before the model is closing is handled as a
 * payment cancellation.
 */
using Awesome.Iiko.ViewSession.Helpers;
using Plugin.ZendeNix.App.Helpers;
using Plugin.ZendeNix.App.Wpf.Base;
using Plugin.ZendeNix.App.Wpf.Models;
using Plugin.ZendeNix.App.Wpf.ViewModels;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Plugin.ZendeNix.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для WaitPaymentPopupView.xaml
    /// </summary>
    public partial class WaitPaymentPopupView : Window
    {
        public new WaitPaymentPopupViewModel DataContext
        {
            get
            {
                return base.DataContext as WaitPaymentPopupViewModel;
            }

            set
            {
                base.DataContext = value;
            }
        }

        public WaitPaymentPopupView()
        {
            InitializeComponent();

            Loaded += (sender, e) =>
            {
                WindowState = WindowState.Normal;
                WindowHelper.CenterWindow(this, ScreenHelper.GetPrimaryScreen());
            };
        }

        /// <summary>
        /// If the model's IsClosing is still false, OnPaymentCancel runs before teardown. When
        /// DataContext or Model is null the comparison gives null, not false, so the cancel is
        /// skipped.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (DataContext?.Model?.IsClosing == false)
            {
                DataContext?.Model?.OnPaymentCancel();
            }

            DataContext?.Model.Dispose();
            DataContext?.Dispose();
            // Clearing DataContext drops the window's reference, so bindings no longer reach the
            // disposed objects.
            DataContext = null;
        }

        public static Window Generator(
            IOrder order,
            decimal paymentSum,
            IPointOfSale pointOfSale,
            IOperationService operation,
            IViewManager viewManager,
            Action onCancel,
            Action<decimal, string> onOnline,
            Action<decimal, string> onOffline)
        {
            var window = new WaitPaymentPopupView();
            var viewModel = new WaitPaymentPopupViewModel();
            var model = new WaitPaymentPopupModel(
                order,
                paymentSum,
                pointOfSale,
                operation,
                viewManager,
                onCancel,
                onOnline,
                onOffline);
            return MvvmFactory.CreateWindow(model, viewModel, window);
        }
    }
}
