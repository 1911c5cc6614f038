/*
 * View model for the POS settings screen. Run loads the outlet's POS list from the client, sorted
 * by name, and selects the configured POS key or else the first entry. CreatePos and SavePosKey
 * each work on a background task: they ask for a PIN through the view manager, authenticate it,
 * then call the client or ConfigManager. UI updates after a successful creation go back through
 * the dispatcher captured in the constructor. RxWindowStatus.ChangeState is switched around these
 * operations.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Clients.NewPay.Models;
using Clients.NewPay.Pos;
using Plugin.ZendeNix.App.Helpers;
using Plugin.ZendeNix.App.Wpf.Base;
using Resto.Front.Api;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;
using Serilog;

#pragma warning disable IDE1006 // Стили именования
#pragma warning disable CS8618 // Поле, не допускающее значения NULL, должно содержать значение, отличное от NULL, при выходе из конструктора. Рассмотрите возможность добавления модификатора "requir".

namespace Plugin.ZendeNix.App.Wpf.Models
{
    /// <summary>
    /// Модель отображения данных кассовых станций (POS)
    /// </summary>
    internal class SettingPosModel : BaseModel
    {
        private readonly ILogger _logger;
        private readonly PosClient _client;
        private readonly IViewManager _viewManager;
        private readonly Dispatcher _dispatcher;

        private ObservableCollection<PosResponse> _posList = new ObservableCollection<PosResponse>();

        /// <summary>
        /// Holds an index into PosList, not a key. SavePosKey reads PosList[SelectedPos], so it
        /// must stay a valid position.
        /// </summary>
        private int _selectedPos;

        private string _nameNewPos;

        /// <summary>
        /// Имя новой кассы
        /// </summary>
        public string NameNewPos
        {
            get => _nameNewPos;
            set => Set(ref _nameNewPos, value);
        }

        /// <summary>
        /// Список касс торгово-точки
        /// </summary>
        public ObservableCollection<PosResponse> PosList
        {
            get { return _posList; }
            set { Set(ref _posList, value); }
        }

        /// <summary>
        /// Выделенный 
        /// </summary>
        public int SelectedPos
        {
            get => _selectedPos;
            set
            {
                // IndexOf returns -1 when no entry matched. For example, a configured key that is
                // missing from the list gives -1, which becomes 0 and selects the first POS.
                if (value < 0)
                    value = 0;
                Set(ref _selectedPos, value);
            }
        }


        /// <summary>
        /// Модель отображения данных для кассовых станций (POS)
        /// </summary>
        /// <param name="viewManager"></param>
        /// <param name="logger"></param>
        /// <param name="client"></param>
        public SettingPosModel(IViewManager viewManager, ILogger logger, PosClient client)
        {
            // Captures the dispatcher of the constructing thread, so the model has to be created
            // on the UI thread for the later BeginInvoke calls to reach it.
            _dispatcher = Dispatcher.CurrentDispatcher;
            _logger = logger;
            _client = client;
            _viewManager = viewManager;
        }

        internal override void Run()
        {
            // Replaces the whole collection through Set instead of editing it, so bindings are
            // notified of one new list.
            PosList = new ObservableCollection<PosResponse>(_client.GetPosList().OrderBy(o => o.PosName));
            // With no configured key the first entry is chosen. An empty list gives -1 here, which
            // the setter clamps to 0.
            SelectedPos = PluginContext.ZendeNixConfig.PosKey != null
                ? PosList.IndexOf(PosList.FirstOrDefault(q => q.PosKey == PluginContext.ZendeNixConfig.PosKey))
                : PosList.IndexOf(PosList.FirstOrDefault());
        }

        #region [ Создать новую кассу ]

        public void CreatePos()
        {
            // The limit of 10 is checked against the loaded list before any PIN prompt is shown.
            if (PosList.Count >= 10)
            {
                PluginContext.Operations.AddErrorMessage("Не возможно добавить более 10 касс", nameof(CreatePos), TimeSpan.FromSeconds(15));
                return;
            }

            RxWindowStatus.ChangeState(true);
            // NewPos runs off the calling thread, and the input dialog inside it waits for the
            // user there.
            Task.Run(NewPos);
        }

        /// <summary>
        /// Действие по созданию новой кассы
        /// </summary>
        private void NewPos()
        {
            try
            {
                var dialog = _viewManager.ShowInputDialog("Для сохранения введите пин-код:", InputDialogTypes.Number);
                RxWindowStatus.ChangeState(true);
                if (!(dialog is NumberInputDialogResult dialogRes))
                    throw new ArgumentNullException("pin", "Не был введен пин-код");

                // From here on, any exception ends in the catch block, which shows the generic
                // server-error message.
                PluginContext.Operations.AuthenticateByPin(dialogRes.Number.ToString());
                // The name check ignores case because both sides are lowered, so "Kassa 1" and
                // "KASSA 1" count as the same name.
                if (PosList.FirstOrDefault(q => q.PosName.ToLower().Equals(NameNewPos.ToLower())) != null)
                    throw new Exception("Касса с таким именем уже существует");

                var posResponse = _client.CreatePos(NameNewPos);
                if (posResponse == null)
                    throw new Exception("Некорректный ответ");

                // Only a NoError response reloads the list and clears the entered name.
                if (posResponse?.CodeError == Clients.NewPay.Enums.ResponseCodeError.NoError)
                {
                    // This code runs on a pool thread, so Run, which replaces the bound PosList,
                    // and the name reset are queued onto the captured UI dispatcher.
                    _dispatcher.BeginInvoke(new Action(() =>
                    {
                        Run();
                        NameNewPos = string.Empty;
                    }));

                    PluginContext.Operations.AddNotificationMessage($"Касса {posResponse.PosName} успешно добавлена", "FpsPlugin",
                        TimeSpan.FromSeconds(10));
                }
                else
                {
                    // Any other code is shown as a warning with its numeric value and the server's
                    // error text.
                    PluginContext.Operations.AddWarningMessage(
                        $"Ошибка NewPay: [{(int)posResponse?.CodeError}] {posResponse.Error}", "FpsPlugin");
                }
            }
            catch (Exception ex)
            {
                // Every failure, including a missing PIN or a duplicate name, shows this same
                // message. The specific reason goes only to the log.
                PluginContext.Operations.AddErrorMessage("Касса не добавлена. Произошла ошибка на сервере", "FpsPlugin",
                    TimeSpan.FromSeconds(30));
                _logger.Error(ex, "При добавлении новой кассы произошел сбой: {ExMessage}", ex.Message);
            }
        }

        #endregion [! Создать новую кассу !]

        #region [ Сохранить выбранную кассу ]

        public void SavePosKey()
        {
            RxWindowStatus.ChangeState(true);
            Task.Run(() =>
            {
                try
                {
                    // A cancelled or non-numeric dialog result fails the pattern match and goes to
                    // the catch block.
                    if (!(_viewManager.ShowInputDialog("Для сохранения введите пин-код:", InputDialogTypes.Number) is NumberInputDialogResult dialogRes))
                        throw new ArgumentNullException("pin", "Не был введен пин-код");

                    PluginContext.Operations.AuthenticateByPin(dialogRes.Number.ToString());

                    // The key is written to storage first. The in-memory config changes only if
                    // PosKeySave returns true, so the next Run selects the saved POS.
                    if (ConfigManager.PosKeySave(PosList[SelectedPos].PosKey))
                    {
                        PluginContext.ZendeNixConfig.PosKey = PosList[SelectedPos].PosKey;
                        PluginContext.Operations.AddNotificationMessage("Настройки кассы сохранены", "FpsPlugin",
                            TimeSpan.FromSeconds(5));
                        // The status is reset to false only on this success path. When PosKeySave
                        // returns false, neither a message nor a state change follows.
                        RxWindowStatus.ChangeState(false);
                    }
                }
                catch (Exception ex)
                {
                    PluginContext.Operations.AddErrorMessage("При сохранении настроек кассы произошел сбой",
                        "FpsPlugin", TimeSpan.FromSeconds(30));
                    _logger.Warning(ex, "При сохранении настроек кассы произошел сбой: {ExMessage}", ex.Message);
                    RxWindowStatus.ChangeState(true);
                }
            });
        }

        #endregion [! Сохранить выбранную кассу !]
    }
}
