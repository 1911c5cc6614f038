/*
 * Binds the POS settings window to SettingPosModel. The POS list, the selected index and the name
 * for a new POS pass straight through, and two commands call the model's save and create methods
 * when their guard conditions hold.
 */
using Plugin.ZendeNix.App.Wpf.Base;
using Plugin.ZendeNix.App.Wpf.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Plugin.ZendeNix.App.Wpf.ViewModels
{
    public class SettingPosViewModel : BaseViewModel
    {
        private SettingPosModel Model
        {
            get
            {
                return base.Model as SettingPosModel;
            }
        }

        public ObservableCollection<Clients.NewPay.Models.PosResponse> PosList
        {
            get
            {
                return Model.PosList;
            }
            set
            {
                Model.PosList = value;
            }
        }

        public int SelectedPos
        {
            get
            {
                return Model.SelectedPos;
            }
            set
            {
                Model.SelectedPos = value;
            }
        }

        public string NameNewPos
        {
            get
            {
                return Model.NameNewPos;
            }
            set
            {
                Model.NameNewPos = value;
            }
        }

        public RelayCommand SaveCommand
        {
            get
            {
                // Save is enabled only if the list is not empty and the entry at index SelectedPos
                // is enabled. An index outside the list throws, and RelayCommand.CanExecute logs
                // that and returns false.
                return new RelayCommand(e => { Model?.SavePosKey(); },
                    ce => { return PosList.Any() && PosList[SelectedPos].IsEnabled; });
            }
        }

        public RelayCommand CreatePosCommand
        {
            get
            {
                // Create is allowed while fewer than 10 POS exist and a name is typed: with 9
                // entries and a name it is enabled, with 10 it is not.
                return new RelayCommand(e => { Model?.CreatePos(); },
                    ce => { return (PosList.Count() < 10 & !string.IsNullOrEmpty(NameNewPos)); });
            }
        }
    }
}
