namespace Plugin.ZendeNix.App.Models
{
    /// <summary>
    /// Defaults describe an unpaid, non-manual payment with a null token and a zero sum.
    /// </summary>
    public class NewPayPaymentDataContext
    {
        /// <summary>
        /// Оплачен ли платеж.
        /// </summary>
        public bool IsPaid { get; set; }

        /// <summary>
        /// Проведена ли оплата вручную.
        /// </summary>
        public bool IsOffline { get; set; }

        /// <summary>
        /// Токен продажи.
        /// </summary>
        public string SaleToken { get; set; }

        /// <summary>
        /// Сумма платежа.
        /// </summary>
        public decimal ResultSum { get; set; }
    }
}
