namespace Plugin.ZendeNix.App.Extensions
{
    using System;
    using System.Linq;

    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.Data.Payments;

    /// <summary>
    /// Методы расширения для <see cref="IOrder"/>.
    /// </summary>
    public static class OrderExtensions
    {
        /// <summary>
        /// Проверяет есть ли в заказе позиция которую можно проигнорировать.
        /// </summary>
        /// <param name="order">Заказ.</param>
        /// <returns>Возможно ли игнорирование.</returns>
        public static bool CanIgnored(this IOrder order)
        {
            // A null order throws instead of returning false.
            if (order is not null)
            {
                return order.Items.Any(item => item.CanIgnored());
            }

            throw new ArgumentNullException(nameof(order));
        }

        /// <summary>
        /// Проверяет есть ли в внутренней позиции заказа "Приятного аппетита"
        /// </summary>
        /// <param name="orderItem">Позиция заказа.</param>
        /// <returns>Возможно ли игнорирование.</returns>
        private static bool CanIgnored(this IOrderRootItem orderItem)
        {
            // Only product items are checked; any other kind of root item never counts as
            // ignorable.
            var orderProductItem = orderItem as IOrderProductItem;
            if (orderProductItem == null)
            {
                return false;
            }

            // Case-insensitive name match on the item itself or on any assigned modifier; one
            // match on any item makes the whole order ignorable.
            return orderProductItem.Product.Name.Equals("Приятного аппетита", StringComparison.OrdinalIgnoreCase)
                   || orderProductItem.AssignedModifiers
                       .Any(item => item.Product.Name.Equals("Приятного аппетита", StringComparison.OrdinalIgnoreCase));
        }
    }
}
