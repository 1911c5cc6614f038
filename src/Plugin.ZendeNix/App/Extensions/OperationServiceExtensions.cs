/*
 * Extensions on the operation service that authenticate the plugin user, print markup on the
 * document printer, find the plugin's pre-external payment type and put it on an order.
 * AddZendeNixPaymentType combines the others: it gets credentials and the payment type, queues
 * deletions and one addition in a single edit session, and submits them with those credentials.
 * Print failures are logged and shown to the user as a timed message instead of being thrown,
 * while authentication failures are rethrown.
 */
namespace Plugin.ZendeNix.App.Extensions
{
    using System;
    using System.Linq;
    using System.Xml.Linq;

    using Models;

    using Newtonsoft.Json;

    using Resto.Front.Api;
    using Resto.Front.Api.Data.Organization.Sections;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Payments;
    using Resto.Front.Api.Data.Print;
    using Resto.Front.Api.Data.Security;
    using Resto.Front.Api.Exceptions;

    using Serilog;

    /// <summary>
    /// Расширения для <see cref="IOperationService"/>.
    /// </summary>
    public static class OperationServiceExtensions
    {
        /// <summary>
        /// Получает данные авторизации пользователя по пин-коду.
        /// </summary>
        public static ICredentials GetCredentials(this IOperationService operationService)
        {
            if (operationService == null)
            {
                throw new ArgumentNullException(nameof(operationService));
            }

            try
            {
                return operationService.AuthenticateByPin("<PLUGIN_USER_PIN>");
            }
            catch (AuthenticationException)
            {
                // The warning is logged and the original exception rethrown with its stack, so
                // callers still have to handle the failure.
                Log.Warning("Cannot authenticate. Check pin for plugin user.");
                throw;
            }
        }

        public static void Print(this IOperationService operationService, XElement element)
        {
            if (operationService == null)
            {
                throw new ArgumentNullException(nameof(operationService));
            }

            // The printer lookup runs outside the try, so an exception from it is not turned into
            // an on-screen message.
            var printer = operationService.TryGetDocumentPrinter();

            try
            {
                var document = new Document { Markup = element };

                operationService.Print(printer, document);

                // Logged only after Print returns without throwing.
                Log.Information("Document print: {@DocumentMarkup}", document.Markup);
            }
            catch (Exception exception)
            {
                Log.Information("Печать чека не доступна из-за ошибки. Ошибка: {Error}", exception.Message);
                // The same text is shown to the operator for ten seconds instead of propagating
                // the exception.
                operationService.AddErrorMessage($"Печать чека не доступна из-за ошибки. Ошибка: {exception.Message}", "FpsPlugin", TimeSpan.FromSeconds(10));
            }
        }

        public static void Print(this IOperationService operationService, string text)
        {
            if (operationService == null)
            {
                throw new ArgumentNullException(nameof(operationService));
            }

            // Wraps plain text in nested "left" elements so the string overload reuses the markup
            // overload and its error handling.
            var element = new XElement("left", new XElement("left", text));

            operationService.Print(element);
        }

        public static IPaymentType GetZendeNixPaymentType(this IOperationService? operationService)
        {
            // A null service falls back to the static plugin context.
            operationService = operationService ?? PluginContext.Operations;
            try
            {
                // First throws InvalidOperationException when no PreExternal type has a name
                // containing the substring (ordinal, case-sensitive); the catch turns that into
                // null.
                return operationService.GetPaymentTypes()
                    .Where(i => i.Kind == PaymentTypeKind.PreExternal)
                    .First(i => i.Name.Contains("ZendeNix"));
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Не удалось получить тип оплаты {TypeName}: {ErrorMessage}", "ZendeNix", exception.Message);
                // Null is returned for any failure, including no match, so callers must check it.
                return null;
            }
        }

        public static void AddZendeNixPaymentType(this IOperationService operationService, IOrder order, object customData)
        {
            var credentials = operationService.GetCredentials();
            var paymentType = operationService.GetZendeNixPaymentType() ?? throw new InvalidOperationException("Тип оплаты ZendeNix не найден");
            var payAdditionalData = new ExternalPaymentItemAdditionalData { CustomData = customData.ToJson() };
            var session = operationService.CreateEditSession();

            // Removes non-prepay items that already use this type or have a zero sum, so repeated
            // calls do not stack duplicate items; the list is materialized before deletions are
            // queued.
            order.Payments
                .Where(payment => !payment.IsPrepay)
                .Where(payment => payment.Type.Id == paymentType.Id || payment.Sum == decimal.Zero)
                .ToList()
                .ForEach(payment => session.DeletePaymentItem(payment, order));

            // Adds the unpaid remainder, e.g. ResultSum 1500 with 500 already processed gives a
            // 1000 item.
            var sum = order.ResultSum - order.ProcessedPaymentsSum;
            session.AddPaymentItem(sum, payAdditionalData, paymentType, order);

            // Nothing changes on the order until this submit succeeds.
            operationService.SubmitChanges(credentials, session);
        }
    }
}
