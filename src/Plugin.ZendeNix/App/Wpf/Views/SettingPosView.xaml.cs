/*
 * The POS settings window, built by Generator from a view manager, a logger and a POS client
 * through MvvmFactory.CreateWindow. It follows RxWindowStatus.ChangeStateSubject: a false status
 * closes it, and a true status toggles it between normal and minimized. The subscription stays in
 * _disposable until Dispose is called.
 */
using Awesome.Iiko.ViewSession.Helpers;
using Clients.NewPay.Pos;
using Plugin.ZendeNix.App.Helpers;
using Plugin.ZendeNix.App.Wpf.Base;
using Plugin.ZendeNix.App.Wpf.Models;
using Plugin.ZendeNix.App.Wpf.ViewModels;
using Resto.Front.Api.UI;
using Serilog;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using System.Windows;

namespace Plugin.ZendeNix.App.Wpf.Views
{
    /// <summary>
    /// Логика взаимодействия для SettingPosView.xaml
    /// </summary>
    public partial class SettingPosView : Window, IDisposable
    {
        private readonly CompositeDisposable _disposable = new CompositeDisposable();

        public SettingPosView()
        {
            InitializeComponent();
            _disposable.Add(RxWindowStatus.ChangeStateSubject.Subscribe(s => WindowStatusChange(s)));
        }

        public static Window Generator(IViewManager viewManager,
            ILogger logger,
            PosClient client)
        {
            var window = new SettingPosView();
            var model = new SettingPosModel(viewManager, logger, client);
            var viewModel = new SettingPosViewModel();

            return MvvmFactory.CreateWindow(model, viewModel, window);
        }

        private void WindowStatusChange(bool status)
        {
            // BeginInvoke queues the change on the window's Dispatcher, so the window is touched
            // on its own thread whatever thread publishes the status.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!status)
                {
                    this?.Close();
                }
                else
                {
                    // Any state other than Normal, including Maximized, goes back to Normal;
                    // Normal goes to Minimized.
                    WindowState = WindowState != WindowState.Normal ? WindowState.Normal : WindowState.Minimized;
                }
            }));
        }

        public void Dispose()
        {
            _disposable?.Dispose();
        }
    }
}
