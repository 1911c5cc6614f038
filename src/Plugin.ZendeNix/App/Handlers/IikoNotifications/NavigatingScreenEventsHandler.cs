/*
 * Subscribes to the front's screen notifications. Before the payment screen opens, it may offer
 * through a popup to add the plugin's payment type for the unpaid balance. Whenever the new screen
 * is not the order payment screen, it closes the second view controller. The popup's cancel
 * callback sets a flag that SetZendeNixPaymentType turns into OperationCanceledException, which
 * NavigatingToPaymentScreen logs and rethrows while other errors are only logged. Both
 * subscriptions live in one CompositeDisposable created in the constructor and released by
 * Dispose.
 */
namespace Plugin.ZendeNix.App.Handlers.IikoNotifications
{
    using System;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;

    using Extensions;

    using Models;

    using Resto.Front.Api;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Organization;
    using Resto.Front.Api.Data.Screens;
    using Resto.Front.Api.Extensions;
    using Resto.Front.Api.UI;

    using Serilog;

    using Wpf.Views;

    using PluginContext = Plugin.ZendeNix.App.PluginContext;

    /// <summary>
    /// Обработчик событий навигации по экранам.
    /// </summary>
    public class NavigatingScreenEventsHandler : IDisposable
    {
        /// <summary>
        /// Подписки на события.
        /// </summary>
        private CompositeDisposable _subscriptions;

        /// <summary>
        /// Инициализирует новый экземпляр класса обработчика событий навигации по экранам.
        /// </summary>
        public NavigatingScreenEventsHandler()
        {
            // Subscriptions become active as soon as the handler is constructed.
            this.SetUp();
        }

        /// <summary>
        /// Освобождает ресурсы при сборке мусора.
        /// </summary>
        ~NavigatingScreenEventsHandler()
        {
            // Passing false skips the subscriptions, so only an explicit Dispose unsubscribes.
            this.Dispose(false);
        }

        /// <summary>
        /// Устанавливает тип оплаты ZendeNix при переходе к экрану оплаты.
        /// </summary>
        /// <param name="order">Заказ.</param>
        /// <param name="operation">Бизнес-операции.</param>
        public void NavigatingToPaymentScreen(IOrder order, IOperationService operation)
        {
            try
            {
                // Delivery orders never get the popup.
                if (order is IDeliveryOrder)
                {
                    return;
                }

                Serilog.Log.Information("Order №{OrderNumber} navigating to payment screen", order.Number);

                var enableVoice = PluginContext.ZendeNixConfig.UseVoiceTemplate;
                // A missing setting counts as enabled; only an explicit false stops the payment
                // type from being offered.
                if (enableVoice ?? true)
                {
                    this.SetZendeNixPaymentType(order, operation);
                }
            }
            catch (OperationCanceledException)
            {
                Log.Information("The transition to the payment screen was canceled for order №{OrderNumber}", order.Number);
                // Rethrown so the cancellation reaches the notification caller instead of being
                // swallowed like the errors below.
                throw;
            }
            catch (Exception exception)
            {
                // Any other failure is logged and the navigation handler returns normally.
                Log.Error(exception, exception.Message);
            }
        }

        /// <summary>
        /// Устанавливает тип оплаты ZendeNix.
        /// </summary>
        /// <param name="order">Заказ.</param>
        /// <param name="operation">Бизнес-операции.</param>
        private void SetZendeNixPaymentType(IOrder order, IOperationService operation)
        {
            // Unpaid remainder, e.g. ResultSum 800 with 800 processed gives 0 and no popup.
            var balance = order.ResultSum - order.ProcessedPaymentsSum;

            if (balance <= 0)
            {
                return;
            }

            // Written by the popup's first callback; the check below sees it only if that callback
            // has run before ShowView returns.
            var cancel = false;

            // The popup receives three callbacks: one sets the cancel flag, one replaces the
            // order's payments with the plugin type, and one only logs that nothing was added.
            PluginContext.ViewController.ShowView(() => ChooserPopupView.Generator(() => { cancel = true; }, () =>
            {
                Serilog.Log.Information("Оплата ZendeNix добавлена через рекомендацию");

                // Stored with the payment item as JSON through AddZendeNixPaymentType, marking it
                // as not yet paid and not offline.
                var zendeNixPaymentDataContext = new NewPayPaymentDataContext
                {
                    IsPaid = false,
                    IsOffline = false,
                    SaleToken = null
                };

                operation.AddZendeNixPaymentType(order, zendeNixPaymentDataContext);
            }, () => { Serilog.Log.Information("Оплата ZendeNix не была добавлена добавлена через рекомендацию"); }));

            if (cancel)
            {
                // Turns the popup's cancel choice into the exception handled in
                // NavigatingToPaymentScreen.
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Подготавливает экземпляр к работе.
        /// </summary>
        private void SetUp()
        {
            // The first subscription passes on only the order and operation service and ignores
            // the point of sale and view manager.
            this._subscriptions = new CompositeDisposable
            {
                PluginContext.Notifications.SubscribeOnNavigatingToPaymentScreen((order, pointOfSale, os, vm) =>
                {
                    this.NavigatingToPaymentScreen(order, os);
                }),
                PluginContext.Notifications.ScreenChanged.Where(screen => screen is not IOrderPayScreen)
                    .Subscribe(screen =>
                    {
                        try
                        {
                            // Runs on every screen change that is not the order payment screen;
                            // errors are logged so they do not reach the observable.
                            PluginContext.ViewControllerSecond.Close();
                        }
                        catch (Exception e)
                        {
                            Serilog.Log.Error(e, e.Message);
                        }
                    })
            };
        }

        /// <summary>
        /// Освобождает ресурсы.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Освобождает ресурсы.
        /// </summary>
        /// <param name="disposing"> </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the composite unsubscribes both notification handlers.
                this._subscriptions?.Dispose();
            }
        }
    }
}
