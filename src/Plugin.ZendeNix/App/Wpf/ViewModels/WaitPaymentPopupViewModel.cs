/*
 * Presents WaitPaymentPopupModel to the waiting-for-payment window. The timer, the manual-payment
 * button, two preloaders and the popup text pass through to the model. Three commands forward to
 * its cancel, offline-payment and check-payment handlers; they are rebuilt on each read and do
 * nothing when no model of the right type is attached.
 */
using Plugin.ZendeNix.App.Wpf.Base;
using Plugin.ZendeNix.App.Wpf.Models;
using System;
using System.Windows;

namespace Plugin.ZendeNix.App.Wpf.ViewModels
{
    public class WaitPaymentPopupViewModel : BaseViewModel
    {
        public new WaitPaymentPopupModel Model
        {
            get
            {
                return base.Model as WaitPaymentPopupModel;
            }
        }

        public TimeSpan TimerTimeSpan
        {
            get
            {
                // Fallbacks when Model is null: a zero timer, the manual-payment button shown,
                // both preloaders collapsed, and empty text, which is also used when the model's
                // text is null.
                return Model?.TimerTimeSpan ?? TimeSpan.Zero;
            }
            set
            {
                Model.TimerTimeSpan = value;
            }
        }

        public Visibility ManualPaymentButtonVisibility
        {
            get
            {
                return Model?.ManualPaymentButtonVisibility ?? Visibility.Visible;
            }
            set
            {
                Model.ManualPaymentButtonVisibility = value;
            }
        }

        public Visibility CheckPaymentPreloaderVisibility
        {
            get
            {
                return Model?.CheckPaymentPreloaderVisibility ?? Visibility.Collapsed;
            }
            set
            {
                Model.CheckPaymentPreloaderVisibility = value;
            }
        }

        public Visibility CancelPaymentPreloaderVisibility
        {
            get
            {
                return Model?.CancelPaymentPreloaderVisibility ?? Visibility.Collapsed;
            }
            set
            {
                Model.CancelPaymentPreloaderVisibility = value;
            }
        }

        public string PopupText
        {
            get
            {
                return Model?.PopupText ?? string.Empty;
            }
            set
            {
                Model.PopupText = value;
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                // The model alone decides what cancelling does. WaitPaymentPopupView calls the
                // same OnPaymentCancel when the window closes while the model is not yet closing.
                return new RelayCommand(view => { Model?.OnPaymentCancel(); }, null);
            }
        }

        public RelayCommand OfflinePaymentCommand
        {
            get
            {
                return new RelayCommand(view => { Model?.OnOfflinePaymentCompleted(); }, null);
            }
        }

        public RelayCommand CheckPaymentCommand
        {
            get
            {
                return new RelayCommand(view => { Model?.OnCheckPayment(); }, null);
            }
        }
    }
}
