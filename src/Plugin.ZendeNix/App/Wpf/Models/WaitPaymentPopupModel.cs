/*
 * Runs one QR payment attempt for an order while a waiting popup is shown. The constructor sends
 * the price and item lines to the payment client. On success it keeps the sale token and QR link,
 * starts a payment-lifetime timer, shows the guest view on a second screen and, on newer Windows,
 * polls the status in the background. Polling, the manual status check, operator-confirmed manual
 * payment, lifetime expiry and the cancel button all pass through TryBeginClosing, so only the
 * first one to get through invokes its callback. It then calls OnClose, which disposes the model
 * and closes the windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Awesome.Iiko.ViewSession.Helpers;
using Clients.NewPay.Enums;
using Clients.NewPay.Models;
using Plugin.ZendeNix.App.Wpf.Base;
using Plugin.ZendeNix.App.Wpf.ViewModels;
using Plugin.ZendeNix.App.Wpf.Views;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.UI;
using Serilog;
using Timer = System.Timers.Timer;
using Polly;

namespace Plugin.ZendeNix.App.Wpf.Models
{
    public class WaitPaymentPopupModel : BaseModel
    {
        /// <summary>
        /// Returns null when the base view model is some other type, so callers use
        /// null-conditional access.
        /// </summary>
        public WaitPaymentPopupViewModel ViewModel
        {
            get => base.ViewModel as WaitPaymentPopupViewModel;
            set => base.ViewModel = value;
        }
        
        /// <summary>
        /// Null until ShowGuestPaymentView has created the guest window, and also when no second
        /// screen was found, so every use goes through ?. .
        /// </summary>
        private GuestPaymentPopupView GuestPaymentView => _guestPaymentPopupView as GuestPaymentPopupView;

        /// <summary>
        /// Amount passed in by the caller; it is sent to the payment client and handed back to the
        /// online and offline callbacks.
        /// </summary>
        private readonly decimal Price;
        private string _saleToken;
        private string _paymentQrCodeLink;
        /// <summary>
        /// One-shot lifetime timer that cancels the payment when it fires; it is created only after
        /// the payment has been created successfully.
        /// </summary>
        private Timer _timerPaymentCancel;
        /// <summary>
        /// Ticks once a second on the dispatcher that was current when the model was built, and
        /// drives the elapsed-time counter.
        /// </summary>
        private DispatcherTimer _dispatcherTimer;
            
        private Action _onCancel;
        private Action<decimal, string> _onOnline;
        private Action<decimal, string> _onOffline;

        private Window _guestPaymentPopupView;

        /// <summary>
        /// Guards the check-and-set in TryBeginClosing, because completion and cancellation can run
        /// at the same time on pool threads, the UI thread and the lifetime timer.
        /// </summary>
        private readonly object _closingLock = new object();
        
        /// <summary>
        /// Looked up from the view controller on each access rather than stored; the result is null
        /// if the current view is some other type.
        /// </summary>
        private WaitPaymentPopupView WaitPaymentPopupView => PluginContext.ViewController.CurrentView as WaitPaymentPopupView;

        public IOrder Order { get; set; }
        public IPaymentItem PaymentItem { get; set; }
        public IPointOfSale PointOfSale { get; set; }
        public IOperationService Operation { get; set; }
        public IViewManager ViewManager { get; private set; }

        /// <summary>
        /// Set once the first outcome begins; background polling and the status checks read it to
        /// stop work after an outcome is chosen.
        /// </summary>
        public bool IsClosing { get; private set; }
        public bool IsPaid { get; private set; }
        public bool IsCreated { get; private set; }

        #region Bindings

        private Visibility _manualPaymentButtonVisibility;
        
        public Visibility ManualPaymentButtonVisibility
        {
            get => _manualPaymentButtonVisibility;
            set
            {
                _manualPaymentButtonVisibility = value;
                OnPropertyChanged(nameof(ManualPaymentButtonVisibility));
            }
        }
        
        private Visibility _checkPaymentPreloaderVisibility;
        
        public Visibility CheckPaymentPreloaderVisibility
        {
            get => _checkPaymentPreloaderVisibility;
            set
            {
                _checkPaymentPreloaderVisibility = value;
                OnPropertyChanged(nameof(CheckPaymentPreloaderVisibility));
            }
        }
        
        private Visibility _cancelPaymentPreloaderVisibility;
        
        public Visibility CancelPaymentPreloaderVisibility
        {
            get => _cancelPaymentPreloaderVisibility;
            set
            {
                _cancelPaymentPreloaderVisibility = value;
                OnPropertyChanged(nameof(CancelPaymentPreloaderVisibility));
            }
        }
        
        private TimeSpan _timerTimeSpan;
        
        /// <summary>
        /// Time elapsed since construction, increased by one second per tick, for example 00:02:15
        /// after 135 ticks.
        /// </summary>
        public TimeSpan TimerTimeSpan
        {
            get => _timerTimeSpan;
            set
            {
                _timerTimeSpan = value;
                OnPropertyChanged(nameof(TimerTimeSpan));
            }
        }
        
        private string _popupText;
        
        public string PopupText
        {
            get => _popupText;
            set
            {
                _popupText = value;
                OnPropertyChanged(nameof(PopupText));
            }
        }

        #endregion

        /// <summary>
        /// All work happens inside the constructor. If creating the payment fails, onCancel is
        /// invoked and the model closes before the constructor returns.
        /// </summary>
        public WaitPaymentPopupModel(IOrder order, decimal paymentSum, IPointOfSale pointOfSale,
            IOperationService operation, IViewManager viewManager, Action onCancel,
            Action<decimal, string> onOnline, Action<decimal, string> onOffline)
        {
            _onCancel = onCancel;
            _onOnline = onOnline;
            _onOffline = onOffline;
            
            // The timer starts before the payment request, so the counter includes the time spent
            // waiting for the create call.
            CreateTimer();
            
            Order = order;
            PointOfSale = pointOfSale;
            Operation = operation;
            ViewManager = viewManager;
            
            CheckPaymentPreloaderVisibility = Visibility.Visible;
            CancelPaymentPreloaderVisibility = Visibility.Visible;
            
            // The manual-payment button appears only when the configuration allows manual
            // confirmation; OnOfflinePaymentCompleted is its action.
            ManualPaymentButtonVisibility = PluginContext.ZendeNixConfig.ManualPayment ? Visibility.Visible : Visibility.Collapsed;

            Price = paymentSum;

            // A zero or negative amount is only logged. The payment request is still sent with
            // that amount.
            if (Price <= 0)
            {
                Log.Warning($"Pending payment started with zero price or no added payment");
            }

            // Exceptions that CreatePayment lets escape, for example from the payment client, are
            // logged and end the attempt the same way as a failed response does.
            try
            {
                CreatePayment();
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                
                _onCancel?.Invoke();
                
                OnClose();
            }
        }
        
        private void TimerTick(object sender, EventArgs e)
        {
            TimerTimeSpan = TimerTimeSpan.Add(TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Resets the backing field directly, so no change notification is raised for the starting
        /// value of zero.
        /// </summary>
        private void CreateTimer()
        {
            _dispatcherTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1),
            };
            _dispatcherTimer.Tick += TimerTick;
            _timerTimeSpan = TimeSpan.Zero;
            _dispatcherTimer.Start();
        }

        /// <summary>
        /// Converts order items into payment item lines. Service lines count as quantity 1 and
        /// product lines keep their amount. Any other item type, and any line whose name resolves
        /// to empty, gets filtered out by the empty-title check.
        /// </summary>
        private List<OrderItem> GetItemsFromOrder(IOrder order)
        {
            List<OrderItem> itemsList = new List<OrderItem>();
            try
            {
                itemsList = order.Items.Select(item =>
                    {
                        if (item is IOrderServiceItem serviceItem)
                        {
                            return new OrderItem
                            {
                                Amount = 1,
                                Price = serviceItem.Price,
                                Title = serviceItem.Service?.Name ?? string.Empty,
                            };
                        }

                        if (item is IOrderProductItem productItem)
                        {
                            return new OrderItem
                            {
                                Amount = productItem.Amount,
                                Price = productItem.Price,
                                Title = productItem.Product?.Name ?? string.Empty,
                            };
                        }

                        // A compound line is priced as the sum of both components plus every
                        // common and component modifier price. For example, primary 100, secondary
                        // 50 and one common modifier with ResultSum 20 give 170. The line's
                        // quantity is the compound amount.
                        if (item is IOrderCompoundItem compoundItem)
                        {
                            decimal sum = 0;
                            sum += compoundItem.PrimaryComponent?.Price ?? 0;
                            sum += compoundItem.SecondaryComponent?.Price ?? 0;

                            sum += compoundItem.CommonModifiers?.Sum(modifier => modifier.ResultSum) ?? 0;
                            // Null product prices inside group modifiers are skipped by the
                            // nullable Sum, and a missing collection adds 0 through the ??
                            // fallback.
                            sum += compoundItem.AvailableCommonGroupModifiers?.Sum(modifier =>
                                modifier.Items.Sum(childModifier => childModifier.Product?.Price)) ?? 0;
                            sum += compoundItem.AvailableCommonSimpleModifiers?.Sum(modifier => 
                                modifier.Product.Price) ?? 0;

                            sum += compoundItem.AvailableComponentGroupModifiers?.Sum(modifier =>
                                       modifier.Items.Sum(childModifier => childModifier.Product?.Price)) ?? 0;
                            sum += compoundItem.AvailableComponentSimpleModifiers?.Sum(modifier =>
                                modifier.Product.Price) ?? 0;
                            
                            return new OrderItem
                            {
                                Amount = compoundItem.Amount,
                                Price = sum,
                                Title = compoundItem.PrimaryComponent?.Product?.Name ?? string.Empty,
                            };
                        }

                        // Placeholder for unsupported item types; its empty title makes the Where
                        // clause drop it.
                        return new OrderItem
                        {
                            Title = string.Empty,
                        };
                    }).Where(item => item.Title != string.Empty)
                    .ToList();
            }
            catch (Exception ex)
            {
                // Any failure while reading the order yields an empty list, and the payment is
                // still created, just without item lines.
                itemsList = new List<OrderItem>();
                
                Log.Error(ex, ex.Message);
            }

            return itemsList;
        }

        /// <summary>
        /// Synchronous create call made from the constructor. The response decides between three
        /// paths: start waiting, report an error code, or quietly cancel.
        /// </summary>
        private void CreatePayment()
        {
            List<OrderItem> itemsList = GetItemsFromOrder(Order);
            
            CreateResponse createPaymentResponse =
                PluginContext.PaymentClient.Create(Price, itemsList);

            // A null response is treated as the service being unreachable. The operator sees an
            // error message for 15 seconds, then the attempt is cancelled and closed.
            if (createPaymentResponse == null)
            {
                Log.Information("Нет доступа к сервису NewPay");
                        
                Operation.AddErrorMessage($"Не удалось получить доступ к NewPay. Попробуйте повторить оплату или предложите другой способ", "FpsPlugin", TimeSpan.FromSeconds(15));
                        
                _onCancel?.Invoke();
                        
                OnClose();

                return;
            }
                    
            // Only a successful create sets IsCreated, and that flag later makes OnPaymentCancel
            // ask the service to cancel and return the sale.
            if (createPaymentResponse.Code == ResponseCode.Success)
            {
                IsCreated = true;
                        
                // The lifetime countdown starts at creation, so an unpaid QR code is cancelled
                // after the configured number of seconds no matter what the operator does.
                StartTimerPaymentCancel();

                // The sale token is needed by every later status check, cancel and return; the QR
                // link is only passed to the guest view.
                _saleToken = createPaymentResponse.SaleToken;
                _paymentQrCodeLink = createPaymentResponse.QrKey;

                CheckPaymentPreloaderVisibility = Visibility.Collapsed;
                CancelPaymentPreloaderVisibility = Visibility.Collapsed;

                // Automatic polling is enabled only on OS versions 6.2 and above. For example, 6.1
                // gets the hint text for the manual button, while 6.2 or 10.0 starts the polling
                // loop.
                var versionInfo = Environment.OSVersion.Version;
                Log.Information("[OS version] minor: {minor}, major: {major}", versionInfo.Minor, versionInfo.Major);

                /* https://en.wikipedia.org/wiki/Microsoft_Windows_version_history */
                
                if (versionInfo.Major < 6 || (versionInfo.Major == 6 && versionInfo.Minor < 2))
                {
                    PopupText = "Автоматическая проверка платежа недоступна, используйте\n кнопку \"Проверить статус оплаты\"";
                }
                else
                {
                    PopupText = "Если ожидание статуса оплаты происходит длительное время, пожалуйста, нажмите на\nкнопку \"Проверить статус оплаты\".";

                    // At 150 retries five seconds apart the loop could last 12.5 minutes, but the
                    // surrounding 10-minute timeout caps the whole run.
                    const int maxRetryCount = 150;
                    
                    // A result is retried only while no confirmed result has arrived and the model
                    // is not closing. Once closing starts, the delegate returns null, the
                    // predicate is false and the loop ends.
                    var waitAndRetryPolicy = Policy
                      .HandleResult<CheckPaymentResponse>(item => (item == null || item.Result != true) && !IsPaid && !IsClosing)
                      .WaitAndRetryAsync(maxRetryCount, (item) => TimeSpan.FromSeconds(5),
                        (restResponse, timeSpan, retryNumber, context) =>
                        {
                            Log.Information("Автоматически подтвердить оплату не удалось. Ожидание {TimeSpan} с. перед повторением. Номер попытки {RetryNumber}", timeSpan, retryNumber);
                        });
                    
                    // The timeout wraps the retry policy, so the 10 minutes cover all attempts and
                    // waits together, not each single call.
                    var timeoutPolicy = Policy
                      .TimeoutAsync(TimeSpan.FromMinutes(10));

                    // The polling task is started but not awaited, so the constructor goes on to
                    // show the guest view while polling runs on the thread pool.
                    timeoutPolicy.WrapAsync(waitAndRetryPolicy)
                      .ExecuteAsync(() =>
                          Task.Run(() =>
                          {
                              try
                              {
                                  // Re-checked on every attempt so that a cancel or manual
                                  // confirmation made in between stops further calls to the
                                  // payment client.
                                  if (IsPaid || IsClosing)
                                  {
                                      return null;
                                  }
                                  
                                  var response = PluginContext.PaymentClient.CheckPayment(_saleToken);
                                  // On a confirmed result, completion runs from this pool thread;
                                  // TryBeginClosing inside it keeps completion from happening
                                  // twice if the manual check confirms at the same time.
                                  if (response?.Result == true)
                                  {
                                      OnPaymentCompleted();
                                  }

                                  return response;
                              }
                              catch (Exception ex)
                              {
                                  // Exceptions are turned into a failed response so the retry
                                  // policy treats them like an unpaid result and keeps polling.
                                  Log.Error(ex, "При подтверждении платежа произошел сбой: {ExMessage}", ex.Message);

                                  return new CheckPaymentResponse
                                  {
                                      Code = ResponseCode.Error,
                                      CodeError = ResponseCodeError.None,
                                      Error = ex.Message,
                                      Result = false,
                                  };
                              }
                          }));
                }

                // Called on both OS paths, so the guest QR view is shown whether or not automatic
                // polling runs.
                ShowGuestPaymentView();
            }
            else if (createPaymentResponse.CodeError != ResponseCodeError.None)
            {
                // The numeric error code and text from the service are logged and shown to the
                // operator before the attempt is cancelled.
                Log.Information("Ошибка NewPay: [{RespCodeError}] {RespError}", (int)createPaymentResponse.CodeError, createPaymentResponse.Error);
                        
                Operation.AddErrorMessage($"Ошибка NewPay: [{(int)createPaymentResponse.CodeError}] {createPaymentResponse.Error}", "FpsPlugin");
                        
                _onCancel?.Invoke();
                        
                OnClose();
            }
            else
            {
                // A non-success response without an error code cancels without any operator
                // message.
                _onCancel?.Invoke();
                        
                OnClose();
            }
        }


        /// <summary>
        /// Public because the view can trigger it directly and the background poll calls it. Only
        /// the first caller through TryBeginClosing switches the guest view to its thank-you state
        /// and invokes the online callback with price and sale token.
        /// </summary>
        public void OnPaymentCompleted()
        {
            if (!TryBeginClosing())
            {
                return;
            }
            
            // The guest window belongs to the UI dispatcher, so its model is updated through that
            // dispatcher even when this runs on a pool thread.
            GuestPaymentView?.Dispatcher.Invoke(() =>
            {
                GuestPaymentView?.DataContext.Model.ShowGratitude();
            });
            
            // Order, Operation and the callbacks are read before OnClose, because Dispose sets
            // them to null.
            Log.Information("Платеж успешно проведен для заказа №{OrderNumber}", Order.Number);
            
            Operation.AddNotificationMessage("Оплата через NewPay завершена успешно", "FpsPlugin", TimeSpan.FromSeconds(15));
            
            _onOnline?.Invoke(Price, _saleToken);
            
            OnClose();
        }
        
        /// <summary>
        /// Manual confirmation by the operator. A confirmed answer follows the same path as online
        /// completion but invokes the offline callback instead.
        /// </summary>
        public void OnOfflinePaymentCompleted()
        { 
            // The waiting popup is minimized while the yes/no prompt is open and is maximized
            // again afterwards, whatever the answer.
            WaitPaymentPopupView.WindowState = WindowState.Minimized;
            
            // The && short-circuits, so TryBeginClosing is tried only after a yes answer, and a no
            // leaves the attempt running.
            if(ViewManager.ShowYesNoPopup("", "Вы уверены\nчто хотите подтвердить оплату в ручном режиме?") && TryBeginClosing())
            {
                GuestPaymentView?.Dispatcher.Invoke(() =>
                {
                    GuestPaymentView?.DataContext.Model.ShowGratitude();
                });

                Log.Information($"Платеж успешно проведен в офлайн режиме для заказа №{Order.Number}");
            
                Operation.AddNotificationMessage("Оплата через NewPay завершена в офлайн режиме", "FpsPlugin", TimeSpan.FromSeconds(15));
            
                _onOffline?.Invoke(Price, _saleToken);
            
                OnClose();
            }
            
            WaitPaymentPopupView.WindowState = WindowState.Maximized;
        }
        
        /// <summary>
        /// Runs from the cancel button and from the lifetime timer's pool thread. It switches the
        /// guest view to its cancel state, asks the service to cancel and return the sale, then
        /// invokes onCancel and closes.
        /// </summary>
        public void OnPaymentCancel()
        {
            try
            {
                if (IsClosing)
                {
                    return;
                }

                // Without a sale token the cancel is refused with an operator message, and the
                // model stays open and not closing.
                if (string.IsNullOrWhiteSpace(_saleToken))
                {
                    PluginContext.Operations.AddErrorMessage("Не удалось получить идентификатор оплаты", "FpsPlugin", TimeSpan.FromSeconds(10));
                    Log.Error($"Не удалось получить SaleToken");
                    
                    return;
                }
            
                // The early IsClosing check above only avoids the message work; this atomic check
                // is what decides which caller proceeds.
                if (!TryBeginClosing())
                {
                    return;
                }

                CancelPaymentPreloaderVisibility = Visibility.Visible;
            
                GuestPaymentView?.Dispatcher.Invoke(() =>
                {
                    GuestPaymentView?.DataContext?.Model?.ShowCancel();
                });

                if (IsCreated)
                {
                    Log.Information("Платеж отменен для заказа №{OrderNumber}", Order?.Number);
            
                    Operation?.AddNotificationMessage("Оплата через NewPay была отменена", "FpsPlugin", TimeSpan.FromSeconds(15));
                    
                    // The token is copied into a local because OnClose below disposes the model
                    // and clears _saleToken before the background task runs.
                    var saleToken = _saleToken;

                    // Cancel and Return run on the thread pool and are not awaited, so the popup
                    // closes without waiting for the service; their failures are only logged.
                    Task.Run(() =>
                    {
                        try
                        {
                            PluginContext.PaymentClient.Cancel();
                            PluginContext.PaymentClient.Return(saleToken);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, ex.Message);
                        }
                    });
                }

                _onCancel?.Invoke();
            
                OnClose();
            }
            catch (Exception ex)
            {
                // On an unexpected failure the closing flag is reset and the preloader hidden, so
                // the operator can press cancel again.
                Log.Error(ex, ex.Message);
                
                IsClosing = false;
                CancelPaymentPreloaderVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Начинает закрытие, если оно еще не начато: оплата завершается или отменяется только один раз
        /// </summary>
        private bool TryBeginClosing()
        {
            // Check and set happen under one lock, so exactly one concurrent caller gets true.
            lock (_closingLock)
            {
                if (IsClosing)
                {
                    return false;
                }

                IsClosing = true;
                return true;
            }
        }

        /// <summary>
        /// Ends the attempt: it marks the model as closing, disposes it, then closes the second
        /// view controller and the popup window from a background task.
        /// </summary>
        public void OnClose()
        {
            // Set without the lock, because every path into here has already decided the outcome
            // or is failing during creation.
            IsClosing = true;
            
            try
            {
                Dispose();
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
            finally
            {
                // Closing runs in the finally block, so the windows are closed even if Dispose
                // throws.
                Task.Run(() =>
                {
                    try
                    {
                        // The one-second wait keeps the thank-you or cancel state that was just
                        // set on the guest view visible briefly before the windows close.
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1));

                        PluginContext.ViewControllerSecond.Close();

                        ViewModel?.Window?.Dispatcher?.Invoke(() =>
                        {
                            ViewModel?.Window?.Close();
                        });
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, e.Message);
                    }
                });
            }
        }
        
        /// <summary>
        /// async void handler for the check-status button. The preloader is shown at the start and
        /// always hidden in the finally block, including after the early returns.
        /// </summary>
        public async void OnCheckPayment()
        {
            Log.Information("Вызвана проверка статуса оплаты");
            
            CheckPaymentPreloaderVisibility = Visibility.Visible;

            try
            {
                // Once an outcome has begun, pressing the button does nothing apart from flashing
                // the preloader.
                if (IsClosing || IsPaid)
                {
                    return;
                }
            
                if (string.IsNullOrWhiteSpace(_saleToken))
                {
                    PluginContext.Operations.AddErrorMessage("Не удалось получить идентификатор оплаты", "FpsPlugin", TimeSpan.FromSeconds(10));
                    Log.Error($"Не удалось получить SaleToken");
                    
                    return;
                }
                            
                // The blocking client call runs on the thread pool so the UI stays responsive.
                // After the await, execution resumes on the UI context.
                var response = await Task.Run(() => PluginContext.PaymentClient.CheckPayment(_saleToken));

                // An explicit error code tells the operator to cancel and offer another payment
                // method; the full response is logged.
                if (response != null && response.Code == ResponseCode.Error)
                {
                    PluginContext.Operations.AddErrorMessage($"Не удалось получить статус оплаты по заказу. Пожалуйста, нажмите на кнопку “Отмена и возврат средств“ и предложите гостю другой способ оплаты.", "FpsPlugin", TimeSpan.FromSeconds(10));
                    Log.Error("Не удалось получить статус оплаты по заказу {@CheckPaymentResponse}", response);
                    
                    return;
                }
                
                if (response?.Result == true)
                {
                    OnPaymentCompleted();
                }
                else if (response?.Status == 0)
                {
                    // Status 0 is reported as not yet paid, and the attempt keeps waiting.
                    PluginContext.Operations.AddNotificationMessage($"Оплата еще не произведена.", "FpsPlugin",
                        TimeSpan.FromSeconds(10));
                }
                else
                {
                    // Reached by a null response, where both Result and Status are null, or by any
                    // other status; the operator is asked to check the connection.
                    PluginContext.Operations.AddErrorMessage($"Не удалось проверить статус оплаты. Проверьте подключение к интернету.", "FpsPlugin", TimeSpan.FromSeconds(10));
                }
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }
            finally
            {
                CheckPaymentPreloaderVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Work is queued to the thread pool and then marshalled onto the main popup window's
        /// dispatcher, because the guest window must be created on the UI thread.
        /// </summary>
        private void ShowGuestPaymentView()
        {
            Task.Run(() =>
            {
                try
                {
                    ViewModel.Window.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            // Only a non-primary screen counts as a guest screen. With a single
                            // monitor the QR view is not shown, and payment can still complete
                            // through polling or the manual buttons.
                            var screen = ScreenHelper.GetScreen(item => !item.Primary);
                            if (screen != null)
                            {
                                _guestPaymentPopupView = GuestPaymentPopupView.Generator(
                                    Operation.GetHostRestaurant().CompanyName, Order.Number, Order.OpenTime, Price,
                                    _paymentQrCodeLink);
                        
                                _guestPaymentPopupView.Show();
                            }
                            else
                            {
                                Log.Information("There is no guest screen, a second monitor is required to display the QR-code");
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Information("Гостевое окно не удалось вывести: {ErrorMEssage}", e.Message);
                        }
                    });
                }
                catch (Exception e)
                {
                    Log.Information("Гостевое окно не удалось вывести: {ErrorMEssage}", e.Message);
                }
            });
        }

        /// <summary>
        /// Reads the lifetime from configuration, for example 300 seconds becomes a 300000 ms
        /// interval.
        /// </summary>
        private void StartTimerPaymentCancel()
        {
            var timeSec = PluginContext.ZendeNixConfig.PayLifetimeInSecond;
            
            _timerPaymentCancel = new Timer(TimeSpan.FromSeconds(timeSec).TotalMilliseconds);
            // The Elapsed handler runs on a pool thread. If an outcome has already begun,
            // OnPaymentCancel returns at once.
            _timerPaymentCancel.Elapsed += (sender, arg) => OnPaymentCancel();
            _timerPaymentCancel.AutoReset = false;
            _timerPaymentCancel.Start();
        }

        /// <summary>
        /// Clears every reference and callback so later null-conditional invocations do nothing. It
        /// stops the elapsed-time counter and disposes the lifetime timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    _saleToken = null;
                    _paymentQrCodeLink = null;
                    Order = null;
                    PaymentItem = null;
                    PointOfSale = null;
                    Operation = null;
                    ViewManager = null;
                    _onCancel = null;
                    _onOnline = null;
                    _onOffline = null;
                    _dispatcherTimer?.Stop();

                    // The lifetime timer is disposed and the field cleared, so a second Dispose
                    // call skips this block.
                    if (_timerPaymentCancel != null)
                    {
                        _timerPaymentCancel?.Dispose();
                        _timerPaymentCancel = null;
                    }
                }
            }
            catch (ObjectDisposedException e)
            {
                Log.Error(e, e.Message);
            }
            catch (AggregateException e)
            {
                Log.Error(e, e.Message);
            }

            // The base disposal runs after the local cleanup, even when one of the two logged
            // exception types was caught.
            base.Dispose(disposing);
        }
    }
}
