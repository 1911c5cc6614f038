/*
 * Maps the service's payment calls onto ClientBase.Send, so each call returns null when the
 * request fails. Create posts the sum, the items and the payment lifetime. Cancel and Return both
 * post to payment/return and differ only in the request Type, and in the sale token that Return
 * sends.
 */
using System.Collections.Generic;
using Clients.NewPay.Models;
using Plugin.ZendeNix.App.Enums;
using Plugin.ZendeNix.App.Models;
using Serilog;

namespace Clients.NewPay.Payment
{
    public interface IPaymentClient
    {
        CreateResponse Create(decimal price, List<OrderItem> items);
        CheckPaymentResponse CheckPayment(string saleToken);
        ReturnResponse Cancel();
        ReturnResponse Return(string saleToken);
    }

    /// <summary>
    /// Платежи кассы в сервисе ZendeNix.
    /// </summary>
    public class PaymentClient : ClientBase, IPaymentClient
    {
        public PaymentClient(ILogger logger, Settings settings) : base(logger, settings)
        {
        }

        /// <summary>
        /// Создает платеж на сумму с позициями заказа.
        /// </summary>
        public CreateResponse Create(decimal price, List<OrderItem> items)
        {
            // Lifetime comes from Settings.PayLifetimeInSecond on each call, and it is 0 if that
            // property was never set.
            return Send<CreateResponse>("payment/create", new { Price = price, Lifetime = Settings.PayLifetimeInSecond, Items = items });
        }

        public CheckPaymentResponse CheckPayment(string saleToken)
        {
            return Send<CheckPaymentResponse>("payment/check", new { SaleToken = saleToken });
        }

        /// <summary>
        /// Отменяет ожидающий оплаты платеж кассы.
        /// </summary>
        public ReturnResponse Cancel()
        {
            // No sale token is sent, so only the X-Pos-Key header tells the service which POS the
            // cancel is for.
            return Send<ReturnResponse>("payment/return", new NewPayRequest { Type = ZendeNixRequestType.Cancel });
        }

        /// <summary>
        /// Возвращает средства по оплаченному платежу.
        /// </summary>
        public ReturnResponse Return(string saleToken)
        {
            return Send<ReturnResponse>("payment/return", new NewPayRequest { SaleToken = saleToken, Type = ZendeNixRequestType.Return });
        }
    }
}
