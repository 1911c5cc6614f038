using System;
using Clients.NewPay.Enums;

namespace Clients.NewPay.Models
{
    /// <summary>
    /// Настройки доступа к сервису ZendeNix.
    /// </summary>
    public class Settings
    {
        public string ApiKey { get; set; }
        public string UserToken { get; set; }
        public string PosKey { get; set; }
        /// <summary>
        /// In seconds; sent as Lifetime with every created payment.
        /// </summary>
        public int PayLifetimeInSecond { get; set; }
        public Uri Server { get; set; }
    }

    /// <summary>
    /// Позиция заказа в платеже.
    /// </summary>
    public class OrderItem
    {
        public string Title { get; set; }
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
    }

    /// <summary>
    /// Base of every response. If the JSON has no Code, it keeps the default 0, which is Ok.
    /// </summary>
    public class ReturnResponse
    {
        public ResponseCode Code { get; set; }
        public ResponseCodeError CodeError { get; set; }
        public string Error { get; set; }
    }

    public class CreateResponse : ReturnResponse
    {
        /// <summary>
        /// Token that CheckPayment and Return take.
        /// </summary>
        public string SaleToken { get; set; }

        /// <summary>
        /// Ссылка на оплату, которую показывает QR-код.
        /// </summary>
        public string QrKey { get; set; }
    }

    public class CheckPaymentResponse : ReturnResponse
    {
        /// <summary>
        /// Nullable so that a field missing from the JSON stays null instead of becoming false.
        /// </summary>
        public bool? Result { get; set; }

        /// <summary>
        /// Состояние платежа: 0 - ожидает оплаты.
        /// </summary>
        public int? Status { get; set; }
    }

    /// <summary>
    /// Касса торговой точки.
    /// </summary>
    public class PosResponse : ReturnResponse
    {
        public string PosName { get; set; }
        public string PosKey { get; set; }
        public bool IsEnabled { get; set; }
    }
}
