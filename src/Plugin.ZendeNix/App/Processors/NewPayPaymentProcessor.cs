/*
 * Implements the Front API external payment processor for NewPay. Per-payment state is kept as a
 * NewPayPaymentDataContext serialized to JSON in the payment context's custom data. CollectData
 * seeds that state and rejects orders with nothing left to pay, and OnPaymentAdded stretches an
 * unpaid item to the order's remaining amount. Pay shows the waiting popup and records the outcome
 * through its callbacks, CanPaySilently and PaySilently reuse a stored paid state, and
 * ReturnPayment sends the stored sale token to the payment client. Cancellation and failure
 * exceptions pass through unchanged; other exceptions are logged and rethrown as
 * PaymentActionFailedException.
 */
using Awesome.Iiko.ViewSession.Helpers;
using Newtonsoft.Json;
using Plugin.ZendeNix.App.Extensions;
using Plugin.ZendeNix.App.Wpf.Views;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;
using Clients.NewPay.Enums;
using Clients.NewPay.Models;
using Plugin.ZendeNix.App.Models;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Guid = System.Guid;

namespace Plugin.ZendeNix.App.Processors
{
    /// <summary>
    /// Inherits MarshalByRefObject so calls reach this instance by reference across application
    /// domain boundaries; InitializeLifetimeService sets its lease.
    /// </summary>
    public sealed class NewPayPaymentProcessor : MarshalByRefObject, IExternalPaymentProcessor
    {
        public string PaymentSystemKey { get; }
        public string PaymentSystemName { get; }

        public NewPayPaymentProcessor()
        {
            PaymentSystemKey = "new_pay_key";
            PaymentSystemName = "NewPay";
        }

        /// <summary>
        /// Returns the handle from RegisterPaymentSystem for the caller to keep. When a
        /// LicenseRestrictionException or any other exception occurs, it logs and returns null
        /// instead.
        /// </summary>
        public static IDisposable Register()
        {
            IDisposable result = null;
            try
            {
                result = PluginContext.Operations.RegisterPaymentSystem(new NewPayPaymentProcessor(), false);
                Log.Information("{PaymentProcessorName} was registered.", nameof(NewPayPaymentProcessor));
            }
            catch (LicenseRestrictionException ex)
            {
                Log.Error(ex, "{PaymentProcessorName} wasn't registered.", nameof(NewPayPaymentProcessor));
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Null gives an unlimited remoting lease, so the proxy is not disconnected after an idle
        /// period.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Runs before a NewPay payment is added. It makes sure the order still has an unpaid
        /// balance and that the payment's custom data holds a NewPayPaymentDataContext for Pay and
        /// CanPaySilently to read.
        /// </summary>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // The secondary-screen popup runs on a pool thread without being awaited, and its
                // errors are only logged, so it neither delays nor fails the payment.
                Task.Run(() =>
                {
                    try
                    {
                        if (ScreenHelper.GetScreen(item => !item.Primary) != null)
                        {
                            PluginContext.ViewControllerSecond.ShowView(() => BlackGuestPopupView.Generator());
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Information("При попытке отобразить qr-code произошел сбой: {ExMessage}", ex.Message);
                    }
                });

                var order = PluginContext.Operations.GetOrderById(orderId);
                // A missing order counts as zero. For example, ResultSum 1000 with 1000 already
                // processed leaves 0 and throws, while 400 processed leaves 600 and continues.
                var orderResultSum = order?.ResultSum ?? decimal.Zero;
                var processedPaymentsSum = order?.ProcessedPaymentsSum ?? decimal.Zero;
                if (orderResultSum - processedPaymentsSum <= decimal.Zero)
                {
                    throw new PaymentActionFailedException("Заказ уже полностью покрыт платежами.");
                }
                // When the context has no stored data yet, this seeds an unpaid, online state with
                // no sale token, so later deserialisation finds JSON.
                var data = context.GetCustomData()?.GetObjectFromJson<NewPayPaymentDataContext>();
                if (data == null)
                {
                    data = new NewPayPaymentDataContext
                    {
                        IsOffline = false,
                        IsPaid = false,
                        SaleToken = null
                    };
                    context.SetCustomData(data.ToJson());
                }

                // Offline or paid states return early, so the log below records only payments
                // still awaiting NewPay.
                if (data.IsOffline)
                {
                    return;
                }

                if (data.IsPaid)
                {
                    return;
                }
                Log.Information("Оплата NewPay добавлена из редактора оплаты или предоплаты");
            }
            catch (PaymentActionCancelledException)
            {
                throw;
            }
            catch (PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is logged and rewrapped, so the host receives
                // PaymentActionFailedException with the original message.
                Log.Error(ex, ex.Message);
                throw new PaymentActionFailedException(ex.Message);
            }
        }

        /// <summary>
        /// Refunds through the NewPay client using the sale token that Pay stored; a zero or
        /// negative sum is only logged.
        /// </summary>
        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            ReturnResponse ret = null;
            try
            {
                if (sum <= decimal.Zero)
                {
                    Log.Warning("Обрабатывается возврат с нулевой суммой.");
                    return;
                }

                var data = JsonConvert.DeserializeObject<NewPayPaymentDataContext>(context.GetCustomData());
                // ResultSum is set only for the log entries below; the context's custom data is
                // not written back.
                data.ResultSum = sum;
                ret = PluginContext.PaymentClient.Return(data.SaleToken);

                // A null response fails the refund with the same message as an unhandled error
                // code.
                if (ret == null)
                {
                    throw new PaymentActionFailedException("Нет доступа к NewPay. Возврат средств неудается выполнить.");
                }

                if (ret.Code != ResponseCode.Ok)
                {
                    // OperationAlreadyStatusCancel and OperationNotFounded are accepted as a
                    // finished refund: each logs, writes a statistics entry tagged Cancel and
                    // returns normally. Any other error code fails the refund.
                    switch (ret.CodeError)
                    {
                        case ResponseCodeError.OperationAlreadyStatusCancel:
                            {
                                Log.Information("Операция уже в статусе возврата.");
                                // The statistics log has its own try, so a failure reading the
                                // host terminal cannot turn an accepted refund into a failure.
                                try
                                {
                                    Log.Information("Cancel {HostTerminalId} {HostTerminalName} {SaleToken} {Tag}", PluginContext.Operations.GetHostTerminal().Id, PluginContext.Operations.GetHostTerminal().Name, data.SaleToken, "Cancel");
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex, "Не удалось отправить статистический лог из-за ошибки: {ErrorMessage}", ex.Message);
                                }
                                break;
                            }
                        case ResponseCodeError.OperationNotFounded:
                            {
                                Log.Information("Операция не найдена.");
                                try
                                {
                                    Log.Information("Cancel {@HostTerminalId} {@HostTerminalName} {@SaleToken} {@Tag}", PluginContext.Operations.GetHostTerminal().Id, PluginContext.Operations.GetHostTerminal().Name, data.SaleToken, "Cancel");
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex, "Не удалось отправить статистический лог из-за ошибки: {ErrorMessage}", ex.Message);
                                }
                                break;
                            }
                        default:
                            throw new PaymentActionFailedException("Нет доступа к NewPay. Возврат средств неудается выполнить.");
                    }
                    return;
                }

                Log.Information("Возврат средств: {@NewPayPaymentDataContext}", data);
            }
            catch (PaymentActionFailedException ex)
            {
                // ret is still null here when the failure came before the client call or from a
                // null response, so the logged response may be empty.
                Log.Error("Возврат средств неудается выполнить. {ErrorMessage}: {@NewPayReturnResponse}", ex.Message, ret);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Не удалось корректно провести операцию возврата средств из-за ошибки: {ErrorMEssage}", ex.Message);
                throw new PaymentActionFailedException(ex.Message);
            }
        }

        /// <summary>
        /// After the item is added, an unpaid NewPay item is resized to cover whatever the other
        /// payments leave of the order total.
        /// </summary>
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                // Missing custom data yields null, not false, so the item is left as it is; only
                // an explicitly unpaid state is resized.
                if ((context.GetCustomData()?.GetObjectFromJson<NewPayPaymentDataContext>())?.IsPaid == false)
                {
                    // Example: an order total of 1500 with another payment of 500 sets this item
                    // to 1000, whatever sum it was added with.
                    var resultSum = order.ResultSum - order.Payments.Where(item => item != paymentItem).Sum(item => item.Sum);
                    var changeSet = operationService.CreateEditSession();
                    changeSet.ChangePaymentItemSum(resultSum, decimal.Zero, resultSum, paymentItem, order);
                    // The edit session is submitted with the plugin's own credentials from
                    // PluginContext.
                    operationService.SubmitChanges(PluginContext.Credentials, changeSet);
                }
            }
            catch (PaymentActionCancelledException)
            {
                throw;
            }
            catch (PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                throw new PaymentActionFailedException(ex.Message);
            }
        }

        /// <summary>
        /// Makes no NewPay call and only copies the stored state to rollback data. This matches
        /// CanPaySilently, which allows silent payment only when that state is already paid.
        /// </summary>
        public void PaySilently(decimal sum, Guid orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            context.SetRollbackData(context.GetCustomData());
        }

        /// <summary>
        /// Shows the NewPay waiting popup for this sum, then turns the state its callbacks left
        /// into the payment result. A cancel throws PaymentActionCancelledException, a missing
        /// confirmation throws PaymentActionFailedException, and a confirmed payment returns
        /// normally.
        /// </summary>
        public void Pay(decimal sum, IOrder order, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                if (sum <= decimal.Zero)
                {
                    Log.Warning("Обрабатывается оплата с нулевой суммой. Оплаты в заказе {@Payments}", order.Payments);
                    return;
                }
                viewManager.ChangeProgressBarMessage("Пожалуйста, подождите");

                // Pay depends on CollectData having stored JSON; null or malformed custom data
                // throws here and ends up as the generic failure below.
                var data = JsonConvert.DeserializeObject<NewPayPaymentDataContext>(context.GetCustomData());
                var cancel = false;

                try
                {
                    // The first callback marks cancellation, the second records an automatic
                    // confirmation (IsOffline false) and the third a manual one (IsOffline true).
                    // Both confirmations store the sale token and this sum, not the price they
                    // receive.
                    PluginContext.ViewController.ShowView(() => WaitPaymentPopupView.Generator(order, sum, pointOfSale, operationService, viewManager, () =>
                    {
                        cancel = true;
                    }, (price, saleToken) =>
                    {
                        data.IsPaid = true;
                        data.IsOffline = false;
                        data.SaleToken = saleToken;
                        data.ResultSum = sum;
                        context.SetInfoForReports("Подтверждена в автоматическом режиме", "Подтверждена в автоматическом режиме");
                        Log.Information("{@NewPayPaymentDataContext}", data);
                    }, (price, saleToken) =>
                    {
                        data.IsPaid = true;
                        data.IsOffline = true;
                        data.SaleToken = saleToken;
                        data.ResultSum = sum;
                        context.SetInfoForReports("Подтверждена в ручном режиме", "Подтверждена в ручном режиме");
                        Log.Information("{@NewPayPaymentDataContext}", data);
                    }));
                }
                catch (Exception ex)
                {
                    // A popup failure is treated as a cancellation rather than as a failure.
                    Log.Error(ex, ex.Message);
                    cancel = true;
                }
                finally
                {
                    // Whatever the callbacks set is saved even when showing the popup threw, so a
                    // confirmation already recorded is not lost.
                    context.SetCustomData(JsonConvert.SerializeObject(data));
                }

                // Cancellation is checked first, so it wins even if a confirmation callback also
                // ran.
                if (cancel)
                {
                    throw new PaymentActionCancelledException();
                }

                // Reached when the popup closed without any callback setting IsPaid.
                if (!data.IsPaid)
                {
                    Log.Information("Был совершен не корректный выход из попапа оплаты NewPay");
                    throw new PaymentActionFailedException("Заказ не был оплачен.");
                }
            }
            catch (PaymentActionCancelledException)
            {
                throw;
            }
            catch (PaymentActionFailedException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                throw new PaymentActionFailedException("Не удалось провести оплату NewPay. Попробуйте повторно либо удалите тип оплаты из заказа.");
            }
            finally
            {
                // Runs on every exit, including the zero-sum return, so rollback data always
                // mirrors the custom data as it stands.
                context.SetRollbackData(context.GetCustomData());
            }
        }

        /// <summary>
        /// Returns true only when Pay has already recorded a paid state; missing or unreadable
        /// custom data is logged and rethrown instead of answered with false.
        /// </summary>
        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            try
            {
                var data = JsonConvert.DeserializeObject<NewPayPaymentDataContext>(context.GetCustomData());
                return data.IsPaid;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                throw;
            }
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            return true;
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
        }
    }
}
