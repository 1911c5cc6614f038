/*
 * Exposes ChooserPopupModel's three choices as bindable commands. Each getter builds a new
 * RelayCommand on every read. The ?. call makes a command do nothing when no model of the expected
 * type is attached.
 */
using Plugin.ZendeNix.App.Wpf.Base;
using Plugin.ZendeNix.App.Wpf.Models;

namespace Plugin.ZendeNix.App.Wpf.ViewModels
{
    public class ChooserPopupViewModel : BaseViewModel
    {
        public new ChooserPopupModel Model
        {
            get
            {
                return base.Model as ChooserPopupModel;
            }
        }

        /// <summary>
        /// These flags are separate from the model's IsClosing and IsPaid; the window's closing
        /// handler reads the model's flags.
        /// </summary>
        public bool IsClosing
        {
            get; set;
        }

        public bool IsPaid
        {
            get; set;
        }

        public RelayCommand CancelCommand
        {
            get
            {
                return new RelayCommand(view => { Model?.SelectCancel(); }, null);
            }
        }

        public RelayCommand ZendeNixCommand
        {
            get
            {
                return new RelayCommand(view => { Model?.SelectZendeNix(); }, null);
            }
        }

        public RelayCommand OtherPayCommand
        {
            get
            {
                return new RelayCommand(view => { Model?.SelectOtherPay(); }, null);
            }
        }
    }
}
