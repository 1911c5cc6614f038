/*
 * Backs the popup that asks how to pay. Each of the three Select methods marks the model as
 * closing, runs the matching callback given at construction, then closes the plugin's main view.
 * ChooserPopupViewModel exposes these methods as commands. ChooserPopupView reads IsClosing when
 * its window closes, so a close without a choice is handled as a cancel. The ZendeNix choice also
 * tries to open a second window on a non-primary screen before closing.
 */
using Plugin.ZendeNix.App.Wpf.Base;
using Plugin.ZendeNix.App.Wpf.ViewModels;
using Plugin.ZendeNix.App.Wpf.Views;
using Serilog;
using System;
using System.Threading.Tasks;

namespace Plugin.ZendeNix.App.Wpf.Models
{
    public class ChooserPopupModel : BaseModel
    {
        /// <summary>
        /// The callbacks may be null; each is invoked with ?. and cleared on dispose, so a choice
        /// made after disposal runs no callback.
        /// </summary>
        private Action OnCancel;
        private Action OnZendeNix;
        private Action OnOtherPay;

        public new ChooserPopupViewModel ViewModel
        {
            get
            {
                return base.ViewModel as ChooserPopupViewModel;
            }
            set
            {
                base.ViewModel = value;
            }
        }

        public bool IsClosing
        {
            get; private set;
        }

        public bool IsPaid
        {
            get; private set;
        }

        public ChooserPopupModel(
                Action onCancel,
                Action onZendeNix,
                Action onOtherPay
        )
        {
            IsClosing = false;
            IsPaid = false;
            OnCancel = onCancel;
            OnZendeNix = onZendeNix;
            OnOtherPay = onOtherPay;
        }

        public void SelectCancel()
        {
            IsClosing = true;
            OnCancel?.Invoke();
            PluginContext.ViewController.Close();
        }

        public void SelectZendeNix()
        {
            // IsClosing is set before Close so that ChooserPopupView.Window_Closing does not also
            // run SelectCancel.
            IsClosing = true;
            OnZendeNix?.Invoke();

            try
            {
                // The second view is shown only when a non-primary screen exists. It is shown on a
                // thread-pool task, and the OnlyOnFaulted continuation logs that task's faults,
                // because the catch below only sees errors thrown synchronously.
                if (Awesome.Iiko.ViewSession.Helpers.ScreenHelper.GetScreen(x => x.Primary == false) != null)
                {
                    Task.Run(() => PluginContext
                        .ViewControllerSecond
                        .ShowView(() => BlackGuestPopupView.Generator()))
                        .ContinueWith(task => Log.Information("При попытке отобразить qr-code произошел сбой: {ExMessage}", task.Exception.InnerException.Message), TaskContinuationOptions.OnlyOnFaulted);
                }
            }
            catch (Exception exception)
            {
                Log.Information("При попытке отобразить qr-code произошел сбой: {ExMessage}", exception.Message);
            }

            PluginContext.ViewController.Close();
        }

        public void SelectOtherPay()
        {
            IsClosing = true;
            OnOtherPay?.Invoke();
            PluginContext.ViewController.Close();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                OnCancel = null;
                OnZendeNix = null;
                OnOtherPay = null;
            }
            base.Dispose(disposing);
        }
    }
}
